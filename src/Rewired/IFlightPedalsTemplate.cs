namespace Rewired {

    /// <summary>
    /// A special Controller Template for Flight Sticks with Pedals. Gives easy access
    /// to Elements without depending on knowing their Element Identifier IDs.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {
        IControllerTemplateAxis leftPedal { get; }
        IControllerTemplateAxis rightPedal { get; }
        IControllerTemplateAxis slide { get; }
    }
}
