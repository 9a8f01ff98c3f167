/*
 * Declares two int-backed enums numbered from 1, so a default zero matches no named member.
 */
namespace WorkWithBD
{
    public enum Period :int
    {
        Непериодичный = 1,
        В_пределах_года = 2,
        В_пределах_месяца = 3
    }
    public enum UsingOfTablePart :int
    {
        Для_Элемента = 1,
        Для_Группы = 2,
        Для_Группы_И_Элемента = 3
    }
}
