namespace ST
{
}
