// Stand-in for DevExpress WPF: how a search text matches a value.
namespace DevExpress.Data.Filtering
{
    public enum FilterCondition { Contains, StartsWith, Like }
}
