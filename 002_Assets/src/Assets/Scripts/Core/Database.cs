namespace Core.Database
{
}
