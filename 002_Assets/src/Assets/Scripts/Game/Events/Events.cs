namespace Game.Events
{
}
