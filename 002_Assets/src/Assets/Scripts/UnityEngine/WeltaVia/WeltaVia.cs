namespace UnityEngine.WeltaVia
{
}
