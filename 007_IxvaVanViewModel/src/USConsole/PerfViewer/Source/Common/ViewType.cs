namespace IxvaVan.Common
{
    public enum ViewType
    {
        Login,
        LoginSSO,
        Login2Step,
        LoginSSO2Step,
        Login2StepGoogle,
        LoginSSO2StepGoogle,
        Machines,
        Preferences,
        Close
    }
}
