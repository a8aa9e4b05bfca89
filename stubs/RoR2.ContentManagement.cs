//Stand-in for Risk of Rain 2's content manager
namespace RoR2.ContentManagement;

public static class ContentManager
{
    public static UnlockableDef[] unlockableDefs = [];
}
