namespace DataVar
{
}
