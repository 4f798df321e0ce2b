using System.Collections.Generic;

namespace Sellelor.Interfaces
{
    public interface IOptionProvider
    {
        /// <summary>
        /// Lists options for one VISA resource name.
        /// </summary>
        List<string> GetOptions(string resource);
    }
}
