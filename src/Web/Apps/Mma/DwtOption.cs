/*
 * Serves a web API that reads and replaces the current user's list of DwtItem entries held in
 * DwtOptionVM. Run checks the connection, picks a handler from the action name, and returns an
 * already-completed task. DwtItemObj converts items to and from a form with the type as a string,
 * and DwtPresetObj carries only the name and limits.
 */
using LanvaNo.Types.Card;
using LanvaNo.ViewModel.Mma;
using LanvaNo.Web.Apps.Mma;
using Jaldevo.App.Web;
using Newtonsoft.Json;
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

public class DwtOptionApi
{
    public const string ApiSource = "DwtOption";

    /// <summary>
    /// Looked up again on every access from the current login ID, so each call works on whichever
    /// user is current at that moment.
    /// </summary>
    private DwtOptionVM DwtOptionVM
        => LanvaNo.ViewModel.Mma.DwtOptionVM.GetInstance( MessageCore.User.Current.UserLoginID);

    public bool IsAuthorized( ApiParams a) => a.Is( "action", "initiate");

    public Task<ApiResult> Run( ApiParams a) 
    {
        // Runs synchronously through the calling thread's dispatcher.
        return Dispatcher.CurrentDispatcher.Invoke( 
            new Func<Task<ApiResult>>( () => 
            {
                // The connection check comes first, so no action runs while the user is
                // disconnected.
                if( MessageViewModel.ViewModel.IsNotConnected( MessageCore.User.Current.UserLoginID))
                    throw new JaldeVo.MessengerException();

                ApiResult result;

                // A null action means "get". Matching is exact and case-sensitive, so "Save" is
                // rejected like any unknown name.
                var action = a.Action ?? "get";
                if( action == "get")
                    result = GetDwtItems( a);
                else if( action == "save")
                    result = SaveDwtItems( a);
                else if( action == "load")
                    result = LoadDwtItems( a);
                else
                    throw new NotSupportedException();

                return Task.FromResult( result);
            }),
            DispatcherPriority.Normal
        );
    }

    private ApiResult GetDwtItems( ApiParams a)
        => ApiResult.Success( DwtOptionVM.DwtItems.Select( item => DwtItemObj.From( item)).ToList());

    private ApiResult SaveDwtItems( ApiParams a)
    {
        var data = a.Data.GetValue<SaveDwtItemsRequestObj>();
        var items = data.Items.Select( item => item.ToDwtItem()).ToList();
        // Replaces the whole list instead of merging, so an empty Items list clears every entry.
        DwtOptionVM.DwtItems = items;
        return ApiResult.Success();
    }

    private ApiResult LoadDwtItems( ApiParams a)
        => ApiResult.Success( BuildPresets());

    /// <summary>
    /// Keeps only Name, Minimum and Maximum, dropping Id and Type.
    /// </summary>
    internal List<DwtPresetObj> BuildPresets()
        => DwtOptionVM.DwtItems.Select( a => new DwtPresetObj { Name = a.Name, Minimum = a.Minimum, Maximum = a.Maximum }).ToList();
}

namespace LanvaNo.Web.Apps.Mma
{
    class DwtPresetObj
    {
        public string Name { get; set; }
        public int? Minimum { get; set; }
        public int? Maximum { get; set; }
    }

    class DwtItemObj
    {
        public int? Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public int? Minimum { get; set; }
        public int? Maximum { get; set; }
        public static DwtItemObj From( DwtItem item)
            => new DwtItemObj
               {
                   Id = item.Id, Type = item.Type.ToString(), Name = item.Name, Minimum = item.Minimum, Maximum = item.Maximum
               };

        public DwtItem ToDwtItem()
            => new DwtItem
               {
                   Id = Id, Type = (DwtType)Enum.Parse( typeof( DwtType), Type), Name = Name, Minimum = Minimum, Maximum = Maximum
               };
    }

    class SaveDwtItemsRequestObj
    {
        public List<DwtItemObj> Items { get; set; }
    }
}
