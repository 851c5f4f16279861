namespace Velrolia.UnityUtils
{
}
