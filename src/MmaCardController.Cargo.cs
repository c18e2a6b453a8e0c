using System.Collections.Generic;
using System.Threading.Tasks;
using LanvaNo.Types;
using LanvaNo.Types.Card.Cargo;
using LanvaNo.Types.Card.Tc;
using LanvaNo.Web.Apps.Mma;
using Newtonsoft.Json;

/// <summary>
/// The cargo filters that `.CargoSearch`'s handlers work on, kept in the card database through its
/// procedures (JaldevoDb) as `.TcFilters` and `.TonnageFilters` keep the TC and tonnage filters.
/// </summary>
public partial class MmaCardController
{
    private static string CargoUserId => MessageCore.User.Current?.UserLoginID;

    private async Task<MmaCargoFilterObj> LoadCargoFilterAsync(int id)
        => MmaCargoFilterObj.From((await JaldevoDb.ExecProcsync<CallCargoFilterObj>(new CallCargoGetFilterProcObj() { UID_FLT = id })).Res);

    private Task<List<MmaFilterNodeObj>> LoadFilterNodesAsync()
        => GetMmaNodes("MST_CRG_FLT", (uid, name, parent) => new MmaFilterNodeObj() {
            Id = uid, Name = name, FilterUid = uid, FilterName = name, FilterParentUid = parent,
            CanRename = true, CanDelete = true, CanMove = true, CanInsert = true,
        });

    /// <summary>A new filter under the given parent (0: at the root); its id.</summary>
    private async Task<int?> CreateCargoFilterAsync(int parentId)
    {
        var id = (await JaldevoDb.ExecProcsync<CallCargoFilterObj>(new CallCargoInsertFilterProcObj() { UID_PERSON = CargoUserId })).Res.Id;
        if (parentId != 0)
            await MoveCargoFilterAsync(id, parentId);
        return id;
    }

    /// <summary>Stores the filter (a new one when it has no id); its id.</summary>
    private async Task<int?> SaveCargoFilterAsync(CargoFilter filter)
    {
        var json = JsonConvert.SerializeObject(filter);
        object procObj = filter.Id == null
            ? new CallCargoInsertFilterProcObj() { UID_PERSON = CargoUserId, FILTER = json }
            : new CallCargoUpdateFilterProcObj() { UID_FLT = filter.Id, FILTER = json };
        return (await JaldevoDb.ExecProcsync<CallCargoFilterObj>(procObj)).Res.Id;
    }

    private Task RenameCargoFilterAsync(int? id, string name)
        => JaldevoDb.ExecProcAsync(new CallCargoUpdateFilterNmProcObj() { UID_FLT = id, NM_FILTER = name });

    private Task DeleteCargoFilterAsync(int id)
        => JaldevoDb.ExecProcAsync(new CallCargoDeleteFilterProcObj() { UID_PERSON = CargoUserId, UID_FLT = id });

    private Task MoveCargoFilterAsync(int? id, int? parentId)
        => JaldevoDb.ExecProcAsync(new CallCargoMoveFilterProcObj() { UID_FLT = id, UID_FLT_PRT = parentId });

    private Task SetCargoFilterNodeUseAlarm(int? id, bool useAlarm)
        => JaldevoDb.ExecProcAsync(new CallSetUseFilterAlarmProcObj() { UID_PERSON = CargoUserId, UID_FLT = id, FG_USE_ALARM = useAlarm });

    /// <summary>The cargo cards that the filter admits (all, without one) are no longer new.</summary>
    private Task ClearCargoNewCardAsync(int? filterId)
        => JaldevoDb.ExecProcAsync(new CallClearCargoNewCardProcObj() { UID_PERSON = CargoUserId, UID_FLT = filterId });
}
