namespace Brinonor
{
    public class AutoSizeFormClass
    {
        /// <summary>
        /// 当前登录的用户名，updateUserNewsXLS 按它选择要修改密码的行
        /// </summary>
        public static string name;
    }
}
