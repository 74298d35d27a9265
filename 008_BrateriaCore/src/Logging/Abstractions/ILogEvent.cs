/*
 * Maps one raw event and renders a grouped, count-aware message template.
 */
using Seq.Api.Model.Events;

namespace Brateria.Core.Logging.Abstractions
{
    public interface ILogEvent<in TEvent>
    {
        void Map(TEvent evt);
        string GetMessageTemplate(int count, string userName);
        int Count() => 1;
    }
}
