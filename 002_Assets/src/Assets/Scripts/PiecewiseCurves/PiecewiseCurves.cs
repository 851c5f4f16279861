namespace PiecewiseCurves
{
}
