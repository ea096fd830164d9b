namespace PRL0HA216V2
{
    /// <summary>
    /// This interface is the base inteface for all commands.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Any operation error that happend write in the Fault.
        /// </summary>
        Fault Fault { get; set; }
        /// <summary>
        /// Execute the procedure on defined address and port.
        /// </summary>
        /// <param name="Address">The address of device.</param>
        /// <param name="Port">The port name.</param>
        /// <param name="BaudRate">The baud rate of transfer.</param>
        /// <returns>Is data send correctly.</returns>
        bool Execute(uint Address, string Port, int BaudRate);
    }
}
