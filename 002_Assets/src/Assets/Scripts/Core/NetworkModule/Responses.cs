namespace Core.NetworkModule.Responses
{
}
