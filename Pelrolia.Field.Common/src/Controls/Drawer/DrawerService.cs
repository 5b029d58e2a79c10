/*
 * Holds one BottomDrawer passed in through Initialize and forwards open, close and peek calls to
 * it. Before Initialize, or after it is given null, each call completes without doing anything.
 */
namespace Pelrolia.Field.Common.Controls.Drawer;

public class DrawerService
{
    private BottomDrawer _drawer;

    public void Initialize(BottomDrawer drawer)
    {
        _drawer = drawer;
    }

    public async Task OpenDrawer()
    {
        if (_drawer != null)
        {
            await _drawer.OpenDrawer();
        }
    }

    public async Task CloseDrawer()
    {
        if (_drawer != null)
        {
            await _drawer.CloseDrawer();
        }
    }

    public async Task PeekDrawer()
    {
        if (_drawer != null)
        {
            await _drawer.PeekDrawer();
        }
    }
}
