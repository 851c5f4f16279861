namespace Configuration
{
}
