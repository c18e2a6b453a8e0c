/*
 * Wraps a list of mail address items into one import request object.
 */
using System.Collections.Generic;

namespace LanvaNo.Windows.Contacts
{
    /// <summary>
    /// 联系人列表窗口-导入第三方地址簿
    /// </summary>
    public class MailAddressImportRequestObj
    {
        public List<MailAddressItemObj> mailAddressItemList { get; set; }
    }
}
