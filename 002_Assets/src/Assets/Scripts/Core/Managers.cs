namespace Core.Managers
{
}
