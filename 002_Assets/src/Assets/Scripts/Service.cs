namespace Service
{
}
