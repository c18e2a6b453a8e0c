
/*
 * Holds one mail address and its name, which is one entry of an import list.
 */
namespace LanvaNo.Windows.Contacts
{
    /// <summary>
    /// 联系人列表窗口-导入第三方地址簿
    /// </summary>
    public class MailAddressItemObj
    {
        public string mailAddress { get; set; }

        public string name { get; set; }
    }
}
