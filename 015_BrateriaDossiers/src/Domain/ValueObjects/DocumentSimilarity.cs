/*
 * Row of the Dossiers.DocumentSimilarity table: one pair of document ids, their similarity score,
 * and the dossier the pair belongs to.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.ValueObjects;

[Table("DocumentSimilarity", Schema = "Dossiers")]
public class DocumentSimilarity
{
    public Guid DocA { get; set; }
    public Guid DocB { get; set; }
    public double SimilarityScore { get; set; }
    public int DossierId { get; set; }
}
