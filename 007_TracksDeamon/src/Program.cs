using System;
using TracksDeamon.SendService;

namespace TracksDeamon
{
    public class Program
    {
        /// <summary>
        /// Arguments: repository type name, version file to look for (such as v1.vers), balancer URL.
        /// </summary>
        public static void Main(string[] args)
        {
            var getActualDll = new GetActualDll(args[0], args[1], args[2]);
            Console.WriteLine("done: " + getActualDll.done);
            Console.WriteLine("actualDllFile: " + getActualDll.actualDllFile);
        }
    }
}
