namespace SelveVik.Services.Models.Custom.VelvaLix.ResultModels
{
    /// <summary>
    /// Box is null unless the result fills it.
    /// </summary>
    public class GetBoxByCodeResultModel : BaseResultModel
    {
        public BoxVelvaLix Box { get; set; }
    }
}
