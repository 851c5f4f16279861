namespace Code.Player.Bonus
{
}
