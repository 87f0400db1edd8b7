/*
 * Reward shop driver: open the shop, check for and display a reward, and grant tokens.
 */
namespace Valbezo
{
    public interface PocketChangeDriver
    {
        void Initialize();
        void OpenShop();
        bool HasReward();
        void DisplayReward();
        void RewardTokens(int amount);
    }
}
