/*
 * Device kinds, with None as the zero default value.
 */
namespace DaldeZo.VelsaTec.Model
{
    public enum DeviceTypeEnum
    {
		None,
        PHONE,
        PAD,
        TV,
		PC
    }
}
