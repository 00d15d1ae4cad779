/*
 * Declares one asynchronous lookup of a sample login config template by name.
 */
using Priletor.Online.Models;
using System.Threading.Tasks;

namespace Priletor.Online.BusinessLogic.Logic.Abstract
{
    public interface ISampleLoginConfigTemplateLogic
    {
        Task<SampleLoginConfigTemplateModel> GetTemplateByName(string templateName);
    }
}
