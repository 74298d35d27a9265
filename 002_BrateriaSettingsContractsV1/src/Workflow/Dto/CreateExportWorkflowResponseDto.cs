/*
 * Defines a JSON-serializable record holding one Guid identifier, written under the lowercase
 * property name "id".
 */
using System;
using System.ComponentModel.DataAnnotations;
using MediatR;


using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

/// <summary>
/// Being a record, two instances are equal when their Id values match.
/// </summary>
public record CreateExportWorkflowResponseDto
{
	/// <summary> Id </summary>
    [Required]
    [JsonPropertyName("id")]
	public Guid Id { get; set; }
}
