namespace Code.Fleet
{
}
