/*
 * Response envelope decoded from the server reply; Success() treats only a code of 0 as success.
 */
using DaldeZo.VelsaTec.Common.Manager;
using DaldeZo.VelsaTec.UI;

namespace DaldeZo.VelsaTec.Net
{
    public class NetRet<T>
    {
        public int code;

        public string message;

        public T data;

        public bool Success()
        {
            return code == 0;
        }
    }
}
