/*
 * Names aggregate functions: AVG, COUNT, MIN, MAX and SUM.
 */
namespace ReportGeneration
{
    public enum TypeOfFunction
    {
        AVG,
        COUNT,
        MIN,
        MAX,
        SUM,
    }
}
