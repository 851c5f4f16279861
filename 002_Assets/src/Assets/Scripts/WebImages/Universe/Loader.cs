namespace WebImages.Universe.Loader
{
}
