namespace LWSIMCServer
{
    /// <summary>
    /// The signed-in user's database as the SIMC server engines are handed it: its name, and its
    /// type, which picks the SQL dialect of the commands built for it.
    /// </summary>
    public class UserInfo
    {
        public string DatabaseName { get; set; }

        public string DatabaseType { get; set; }
    }
}
