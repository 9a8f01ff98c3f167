/*
 * Names report kinds; Report compares ReportType against the first two as strings.
 */
namespace ReportGeneration
{
    public enum TypeOfReport
    {
        Таблица,
        Сводная_таблица,
        Диаграмма_Ганта,
    }
}
