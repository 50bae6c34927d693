/*
 * Contract that GetActualDll implements to download and unpack a named package.
 */
using System;
using System.Threading.Tasks;

namespace TracksDeamon.SendService
{
    interface IGetActualDll
    {
        Task<Boolean> GetActualDllFromBalancer(string nameOfrepositar, string directoryRepositary);
    }
}
