namespace Scm.ServerChannel
{
}
