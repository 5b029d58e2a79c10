/*
 * Writes an execution item into the local-machine cache under "Task_Execution_{Id}", replacing any
 * item already stored there. SyncExecutionItem reads it back with the same key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Pelrolia.Field.Core.Apis.Execution.Views;
using MediatR;

namespace Pelrolia.Field.Core.Execution
{
	public static class UpdateDirtyExecutionItemCache
	{
		public class Command : IRequest
		{
			public Command(TaskExecutionDirtyItem item)
			{
				Item = item;
			}

			public TaskExecutionDirtyItem Item { get; set; }


		}

		public class Handler : IRequestHandler<Command>
		{
			public async Task Handle(Command command, CancellationToken cancellationToken)
			{

				var key = $"Task_Execution_{command.Item.Id}";
				try
				{
					// A KeyNotFoundException from the insert is caught and ignored, so the command
					// completes without error in that case.
					await BlobCache.LocalMachine.InsertObject(key, command.Item);

				}
				catch (KeyNotFoundException)
				{
				}
			}
		}
	}
}
