using System.Collections.Generic;
using System.Linq;

namespace Jaldevo.Core
{
    /// <summary>The program's local pages, which ship in its folder under html/.</summary>
    public class HtmlResource
    {
        public const string AddressBook_Html = "html/address-book.html";

        public static HtmlResource Current { get; } = new HtmlResource();

        /// <summary>The page's address relative to the program's folder, with its version and parameters as the query.</summary>
        public string ResourceUrl(string page, string version, Dictionary<string, string> urlParams)
        {
            return page + "?" + global::LanvaNo.Windows.Contacts.UriQueryExtensions.ToQueryString(new[] { new KeyValuePair<string, string>("v", version) }.Concat(urlParams));
        }
    }
}
