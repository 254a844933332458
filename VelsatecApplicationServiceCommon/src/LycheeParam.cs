/*
 * Parameters of the program registered as Lychee in the uninstall registry.
 */
namespace Velsatec.Application.Service.Common
{
    public class LycheeParam : SoftwareParam
    {
        public LycheeParam() : base("Lychee")
        {
        }
    }
}
