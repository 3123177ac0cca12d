// Stand-in for the host's UI types reached from the plugins menu.
namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string text);
    }
}
