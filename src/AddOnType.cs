/*
 * Company add-on kind; Utils.GetAddOnType defaults to SuitRetail.
 */
namespace BelvaTro.BusinessObjects
{
    public enum AddOnType
    {
        SuitRetail = 1,
        SuitCRM = 2
    }
}
