/*
 * Local settings storage: save, load through an out parameter, and clear, each returning a result
 * code.
 */
namespace Valbezo
{
    internal interface IUserSettingsSerializer
    {
        EUserSettingsResult Save(UserSettings saveData);
        EUserSettingsResult Load(out UserSettings saveData);
        EUserSettingsResult CleanSave();
    }
}
