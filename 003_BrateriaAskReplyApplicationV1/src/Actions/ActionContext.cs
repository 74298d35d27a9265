/*
 * Carries the identifiers an action works on (search query, dossier, user and documents) plus an
 * optional parsed JSON payload. The generic subclass adds a typed payload and can rebuild a
 * context around another payload type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Brateria.AskReply.Application.V1.Actions
{
	public class ActionContext
	{
		public Guid SearchQueryId { get; set; }
		public int DossierId { get; set; }
		public Guid UserId { get; set; }
		/// <summary>
		/// The constructor overwrites this default with the argument, or with an empty sequence when
		/// the argument is null.
		/// </summary>
		public IEnumerable<Guid> DocumentIds { get; set; } = [];
		public JsonNode? PayloadJson { get; }

		public ActionContext(
			int dossierId,
			Guid searchQueryId,
			IEnumerable<Guid>? documentIds,
			Guid userId,
			JsonNode? payloadJson)
		{
			SearchQueryId = searchQueryId;
			DossierId = dossierId;
			UserId = userId;
			DocumentIds = documentIds ?? Array.Empty<Guid>();
			PayloadJson = payloadJson;
		}
	}

	public class ActionContext<TPayload> : ActionContext
	{
		public TPayload? Payload { get; }

		public ActionContext(int dossierId, Guid searchQueryId, IEnumerable<Guid>? documentIds, Guid userId, JsonNode? payloadJson, TPayload? payload)
			: base(dossierId, searchQueryId, documentIds, userId, payloadJson)
		{
			Payload = payload;
		}

		/// <summary>
		/// Copies every value from the base context, passing on the same DocumentIds sequence and
		/// PayloadJson node, and attaches the typed payload.
		/// </summary>
		public ActionContext(ActionContext baseContext, TPayload? payload)
			: this(baseContext.DossierId, baseContext.SearchQueryId, baseContext.DocumentIds, baseContext.UserId, baseContext.PayloadJson, payload)
		{ }

		/// <summary>
		/// Returns a new context and leaves this one unchanged, so a step can switch payload type
		/// while the identifiers carry over as they are.
		/// </summary>
		public ActionContext<TNew> WithPayload<TNew>(TNew? newPayload)
		{
			return new ActionContext<TNew>(DossierId, SearchQueryId, DocumentIds, UserId, PayloadJson, newPayload);

		}
	}
}
