/*
 * Parameters of the program registered as EasiSign in the uninstall registry.
 */
namespace Velsatec.Application.Service.Common
{
    public class EasiSignParam : SoftwareParam
    {
        public EasiSignParam() : base("EasiSign")
        {
        }
    }
}
