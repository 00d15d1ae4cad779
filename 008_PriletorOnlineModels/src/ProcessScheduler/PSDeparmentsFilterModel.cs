namespace Priletor.Online.Models.ProcessScheduler
{
    /// <summary>
    /// Фильтр для подразделений
    /// </summary>
    public class PSDeparmentsFilterModel
    {
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }
    }
}
