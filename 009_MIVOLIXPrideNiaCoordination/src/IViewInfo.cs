/*
 * Declares two interfaces with fixed GUIDs: a one-member data-entry contract, and a view contract
 * whose members all return int and take file paths, Boolean flags and integer IDs.
 */
using System;

namespace MIVOLIX.PrideNia.Coordination
{
    /// <summary>
    /// The GUID fixes the interface identity that COM clients bind to, so changing it breaks
    /// clients built against the old value.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("0541AF5B-1382-40cd-954B-01719F2CB19D")]
	public interface IDataEntry
	{
        int DS_DataEntry(String filePath);
    }

    [System.Runtime.InteropServices.GuidAttribute("D1F38BFA-860E-4102-BE7E-CF339E6D1295")]
	public interface IViewInfo
	{
        int DS_Environment();
        int DS_MasterAccessLevel(Boolean Svr, int intMasterID, int intUserID);
        int DS_GetAllList(String filePath, Boolean Svr, int intUserID);
        int DS_GetFileBoxList(String filePath, Boolean Svr, int intUserID);
        int DS_GetMasterList(String filePath, Boolean Svr, int intFileBoxID, int intUserID);
        int DS_GetTaskList(String filePath, Boolean Svr, int intFileBoxID);
        int DS_GetUserList(String filePath, Boolean Svr);
        int DS_AdminGroupUser(int intUserID, Boolean Svr);
        int DS_SetMaster(String masterName, Boolean Svr, int intFileBoxID, int intUserID);
        int DS_SetTask(String taskName, int intTaskSubID, Boolean Svr, int intFileBoxID, int intUserID);
    }
}
