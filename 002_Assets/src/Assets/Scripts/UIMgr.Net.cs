public partial class UIMgr
{
	public static void UnlockUIOnResponse(NetMsg.Response response)
	{
		Instance.IsUILocked = false;
	}
}
