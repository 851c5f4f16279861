namespace UI.Lib
{
}
