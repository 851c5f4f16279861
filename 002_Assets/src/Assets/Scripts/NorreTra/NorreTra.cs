namespace NorreTra
{
}
