/*
 * Lists the outcomes for closing everything, from cancelling to saving all or none.
 */
namespace WinHost.CSharp
{
    public enum CloseAllSaveResult
    {
        CloseCancel = 0,
        CloseSavePrompt = 1,
        CloseSaveAll = 2,
        CloseSaveNone = 3,
    }
}
