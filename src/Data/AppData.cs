/*
 * Keeps an employee roster and a login-attempt log in static in-memory lists that live as long as
 * the process, so nothing added survives a restart. Authenticate looks up a roster entry by login
 * and password. LogLogin appends an attempt to the log. The two don't call each other, so a caller
 * that wants attempts recorded must call LogLogin itself alongside Authenticate.
 */
using RentalApp.Models;

namespace RentalApp.Data;

public static class AppData
{
    /// <summary>
    /// The property is get-only, but the list itself can still change: callers can add or remove
    /// employees, and Authenticate sees those changes at once. Ids are distinct in the seed
    /// entries, but nothing enforces that on later additions.
    /// </summary>
    public static List<Employee> Employees { get; } =
    [
        new Employee { Id = 101, Position = "Продавец", FullName = "Орлов Антон Сергеевич", Login = "Orlov@company.example", Password = "PASSWORD_101", PhotoPath = "Resources/Photos/101.jpg" },
        new Employee { Id = 102, Position = "Продавец", FullName = "Соколов Дмитрий Андреевич", Login = "sokolov@company.example", Password = "PASSWORD_102", PhotoPath = "Resources/Photos/102.jpg" },
        new Employee { Id = 103, Position = "Администратор", FullName = "Морозов Кирилл Олегович", Login = "morozov@company.example", Password = "PASSWORD_103", PhotoPath = "Resources/Photos/103.jpg" },
        new Employee { Id = 104, Position = "Старший смены", FullName = "Волков Глеб Романович", Login = "volkov@company.example", Password = "PASSWORD_104", PhotoPath = "Resources/Photos/104.jpg" },
        new Employee { Id = 105, Position = "Старший смены", FullName = "Зайцев Тимур Львович", Login = "zaitsev@company.example", Password = "PASSWORD_105", PhotoPath = "Resources/Photos/105.jpg" },
        new Employee { Id = 106, Position = "Старший смены", FullName = "Лебедев Артём Павлович", Login = "lebedev@company.example", Password = "PASSWORD_106", PhotoPath = "Resources/Photos/106.jpg" },
        new Employee { Id = 107, Position = "Продавец", FullName = "Козлов Максим Ильич", Login = "kozlov@company.example", Password = "PASSWORD_107", PhotoPath = "Resources/Photos/107.jpg" },
        new Employee { Id = 108, Position = "Продавец", FullName = "Новиков Роман Денисович", Login = "novikov@company.example", Password = "PASSWORD_108", PhotoPath = "Resources/Photos/108.jpg" },
        new Employee { Id = 109, Position = "Продавец", FullName = "Егорова Алина Викторовна", Login = "egorova@company.example", Password = "PASSWORD_109", PhotoPath = "Resources/Photos/109.jpg" },
        new Employee { Id = 110, Position = "Продавец", FullName = "Павлова Дарья Олеговна", Login = "pavlova@company.example", Password = "PASSWORD_110", PhotoPath = "Resources/Photos/110.jpg" }
    ];

    public static Employee? Authenticate(string login, string password)
    {
        // The login matches in any letter case through an ordinal case-insensitive comparison,
        // while the password must match exactly, case included. The first match in list order is
        // returned, or null if none. A null login or password just fails to match instead of
        // throwing.
        return Employees.FirstOrDefault(e =>
            string.Equals(e.Login, login, StringComparison.OrdinalIgnoreCase) && e.Password == password);
    }

    /// <summary>
    /// Each entry is a timestamp, the login as it was given, and whether the attempt succeeded,
    /// kept in the order added.
    /// </summary>
    public static List<(DateTime Timestamp, string Login, bool Success)> LoginHistory { get; } =
    [
        (new DateTime(2022, 5, 15, 13, 13, 0), "Orlov@company.example", true),
        (new DateTime(2022, 5, 16, 13, 13, 0), "sokolov@company.example", true),
        (new DateTime(2022, 5, 17, 13, 13, 0), "morozov@company.example", true),
        (new DateTime(2022, 5, 18, 13, 13, 0), "volkov@company.example", true),
        (new DateTime(2022, 5, 19, 13, 13, 0), "zaitsev@company.example", false),
        (new DateTime(2022, 5, 20, 13, 13, 0), "lebedev@company.example", true),
        (new DateTime(2022, 5, 21, 13, 13, 0), "kozlov@company.example", true),
        (new DateTime(2022, 5, 22, 13, 13, 0), "novikov@company.example", false),
        (new DateTime(2022, 5, 23, 13, 13, 0), "egorova@company.example", true),
        (new DateTime(2022, 5, 24, 13, 13, 0), "pavlova@company.example", true)
    ];

    public static void LogLogin(string login, bool success)
    {
        // Stores local time from DateTime.Now and the login without case normalisation, so one
        // user may appear under several casings.
        LoginHistory.Add((DateTime.Now, login, success));
    }
}
