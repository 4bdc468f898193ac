/// <summary>Ids of the local notifications; all below 20, where the revenue notifications' ids begin.</summary>
public enum NotificationTypes
{
    VotingWillEnaddd = 1,
    DoubleRevenueEnd = 2,
    CheckYourCTMAgain = 3,
    MoonBaseBuilding = 4,
    FireInBuilding = 5,
    ReturnForAbility = 6
}
