/*
 * Message wrapping a context entity, an optional id plus a context type, exposed as the toolkit
 * message's Value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Pelrolia.Field.Core;

namespace Pelrolia.Field.Common.Messaging;

public class SwitchContextMessage(SwitchContextEntity entity) : ValueChangedMessage<SwitchContextEntity>(entity);

public class SwitchContextEntity
{
    public Guid? Id { get; set; }
    public ContextType Context { get; set; }
}
