namespace Game.MarketingPopups
{
}
