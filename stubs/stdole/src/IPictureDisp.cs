// Stand-in for stdole's IPictureDisp (OLE Automation, shipped with Office/Windows, not rebuilt): the
// picture type an Outlook folder's custom icon takes. No member of it is called.
namespace stdole
{
    public interface IPictureDisp
    {
    }
}
