/*
 * A multi-year timeline scale whose units each cover twenty years.
 */
namespace ContentManager.UI.Timelines;
public class TwentyYearScale : MultiYearScale
{
    protected override int YearsPerUnit => 20;
}
