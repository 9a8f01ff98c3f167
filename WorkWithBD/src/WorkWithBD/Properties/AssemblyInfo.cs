using System.Runtime.CompilerServices;

// Скрипт создания базы данных (Resources.Script_create_BD) читает программа AppEnter.
[assembly: InternalsVisibleTo("AppEnter")]
