namespace Code.Player.Level
{
}
