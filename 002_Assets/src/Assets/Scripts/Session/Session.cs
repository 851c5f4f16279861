namespace Session
{
}
