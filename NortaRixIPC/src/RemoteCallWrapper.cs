/*
 * Holds one call's data: instance id, name, argument list, and either a result or exception text;
 * ToString formats it as a log line.
 */
using System.Collections.Generic;

namespace NortaRix.IPC
{
    class RemoteCallWrapper
    {
        public string InstanceId { get; set; }
        public string Name { get; set; }
        public List<object> Args { get; set; }
        public object Result { get; set; }
        public string Exception { get; set; }

        public override string ToString()
        {
            return $"InstanceId:{InstanceId},Name:{Name},Args len:{Args?.Count ?? 0},Result:{Result},Exception:{Exception}";
        }
    }
}
