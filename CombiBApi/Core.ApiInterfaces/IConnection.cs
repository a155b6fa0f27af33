/*
 * One USB-attached device: product and serial names, a master PIN, a string indexer and an Add
 * method that takes a CombiBTasksDto.
 */
using Connection.Dto;

namespace Core.ApiInterfaces
{
    public interface IConnection
    {
        string UsbProductName { get; }
        string UsbSerialNumber { get; }
        string ViewSerialNumber { get; }
        /// <summary>
        /// MasterPin is the only member with a setter.
        /// </summary>
        string MasterPin { get; set; }

        string this[string name] { get; }

        void Add(CombiBTasksDto combiBTasksDto);
    }
}
