/*
 * Brand values parsed case-insensitively from the BIOS brand string; None marks a failed parse.
 */
namespace TalviRio.AutoLaunch.Service
{
    public enum BrandType
    {
        None,
        Other,
        Evritra,
        Think,
        Idea,
        IdeaTab,
        NecConsumer,
        NecCommercial,
        Medion
    }
}
