/*
 * Indexes the injected IAction handlers by the ActionPayloadType each one reports, so a caller can
 * look one up by type. Building the index throws when two handlers claim the same type.
 */
using Brateria.AskReply.Application.Abstractions;
using Brateria.AskReply.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Brateria.AskReply.Application.V1.Actions
{
	internal sealed class ActionFactory : IActionFactory
	{
		private readonly Dictionary<ActionPayloadType, IAction> _actions;

		public ActionFactory(IEnumerable<IAction> actions)
		{
			var map = new Dictionary<ActionPayloadType, IAction>();

			foreach (IAction action in actions)
			{
				if (map.TryGetValue(action.Action, out IAction? existing))
				{
					throw new InvalidOperationException(
						$"Duplicate IAction for '{action.Action}'. Existing: {existing.GetType().Name}, New: {action.GetType().Name}");
				}
				map[action.Action] = action;
			}

			_actions = map;
		}

		/// <summary>
		/// A type with no registered handler yields null rather than an exception.
		/// </summary>
		public IAction? GetAction(ActionPayloadType action)
			=> _actions.TryGetValue(action, out IAction? handler) ? handler : null;
	}
}
