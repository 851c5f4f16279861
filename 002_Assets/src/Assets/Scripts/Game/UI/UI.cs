namespace Game.UI
{
}
