namespace JalvoLio.Uogd
{
}
