using Jaldevo.App.Web;
using System.Threading.Tasks;

namespace LanvaNo.Types
{
    /// <summary>
    /// The card database of the back-end server: a procedure object (Call…ProcObj) names the
    /// procedure by its type and carries its parameters as its fields; the answer is read into the
    /// procedure's result object (Call…Obj).
    /// </summary>
    public static class JaldevoDb
    {
        private const string ProcSuffix = "ProcObj";

        public static Task<T> ExecProcsync<T>(object procObj)
            => WebClient.GetInstance().PostAsync<T>("api/mma/proc", new { name = NameOf(procObj), @params = procObj });

        public static Task ExecProcAsync(object procObj) => ExecProcsync<object>(procObj);

        private static string NameOf(object procObj)
        {
            var name = procObj.GetType().Name;
            return name.EndsWith(ProcSuffix) ? name.Substring(0, name.Length - ProcSuffix.Length) : name;
        }
    }

    /// <summary>The tables that a procedure hands back: T1 holds its rows.</summary>
    public class ProcTables<TRow>
    {
        public System.Collections.Generic.List<TRow> T1 { get; set; } = new System.Collections.Generic.List<TRow>();
    }

    /// <summary>The table that a procedure worked on.</summary>
    public class ProcTableAdapter
    {
        public ProcTable WorkingTable { get; set; } = new ProcTable();
    }

    public class ProcTable
    {
        public string TableName { get; set; }
    }

    /// <summary>A row of the filter tree (CallGetMmaNodes): its id, name and parent.</summary>
    public class MmaNodeRow
    {
        public int UID { get; set; }
        public string NAME { get; set; }
        public int? UID_PRT { get; set; }
    }

    /// <summary>The options of the page's client: the signed-in user.</summary>
    public class MessageClientOptionObj
    {
        public string VC_USERID { get; set; }
    }

    /// <summary>A flag as the page sends it (true/false); reads as a bool.</summary>
    public readonly struct sbool
    {
        private readonly bool value;

        public sbool(bool value) => this.value = value;

        public static implicit operator bool(sbool value) => value.value;

        public static implicit operator sbool(bool value) => new sbool(value);
    }
}
