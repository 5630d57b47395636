/*
 * Sort direction for dynamic ordering: ascending is 0, descending 1.
 */
namespace ZenviVexAdminModels.DataTableModel
{
    public enum DtOrderDir
    {
        Asc = 0,
        Desc = 1
    }
}
