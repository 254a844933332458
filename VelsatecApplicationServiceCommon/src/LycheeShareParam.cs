/*
 * Parameters of the program registered as LycheeShare in the uninstall registry.
 */
namespace Velsatec.Application.Service.Common
{
    public class LycheeShareParam : SoftwareParam
    {
        public LycheeShareParam() : base("LycheeShare")
        {
        }
    }
}
