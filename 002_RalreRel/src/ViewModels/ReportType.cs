/*
 * Kinds of content a report can target: a competition or a comment.
 */
namespace RalreRel.ViewModels
{
    public enum ReportType { Competition, Comment }
}
