namespace TalreRia.Logic.Maps
{
}
