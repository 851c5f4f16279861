namespace Core.Engine
{
}
