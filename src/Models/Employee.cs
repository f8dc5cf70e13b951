/*
 * Plain employee record; Role just returns Position, so MainForm's role checks compare the stored
 * Position text exactly.
 */
namespace RentalApp.Models
{
    public class Employee
    {
        public int Id { get; set; }
        public string FullName { get; set; } = "";
        public string Login { get; set; } = "";
        public string Password { get; set; } = "";
        public string Position { get; set; } = "";
        public string Role => Position; // Для ролей: "Администратор", "Старший смены", "Сотрудник"
        public string PhotoPath { get; set; } = "";
    }
}
