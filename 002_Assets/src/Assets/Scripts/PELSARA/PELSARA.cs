namespace PELSARA
{
}
