namespace ContractSerialization
{
    /// <summary>
    /// Body type of a message that carries no body, such as the ack.
    /// </summary>
    internal class Placeholder
    {
    }
}
