/*
 * Parameters of the service itself, read from its own uninstall registry entry.
 */
namespace Velsatec.Application.Service.Common
{
    public class VelsatecServiceParam : SoftwareParam
    {
        public VelsatecServiceParam() : base(SupportSoftware.VelsatecService)
        {
        }
    }
}
