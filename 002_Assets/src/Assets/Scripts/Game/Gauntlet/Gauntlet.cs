namespace Game.Gauntlet
{
}
