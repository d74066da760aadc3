/*
 * Declares the shapes passed between rows and their handlers: a record describing one selectable
 * key segment, a holder of such choices plus short titles, and a bundle of per-row action
 * delegates whose defaults do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReceivedKeyProcessorApp.Domain.Entities;

namespace ReceivedKeyProcessorApp.ViewModels;

public record EcuKeyChoice (
    int SegmentId, 
    int ShortTitleId, 
    int EditionId, 
    string ShortTitle, 
    string Edition, 
    int SegmentNumber, 
    int SegmentKeyType);

public class EcuKeyChoiceCollection
{
    /// <summary>
    /// Getter-only, so callers fill these lists but cannot replace them.
    /// </summary>
    public List<EcuKeyChoice> List { get; } = new();
    public List<string> ShortTitles { get; } = new();
}

/// <summary>
/// Holds callbacks for each row's button actions.
/// </summary>
public class FillKeyToEcuActions
{
    /// <summary>
    /// Static no-op defaults mean invoking an action left out of the initializer does nothing
    /// rather than throwing.
    /// </summary>
    public Action<EcuLocationRowViewModel, MIDSJTRSTagTemplate> SetTemplate { get; init; } = static (_, _) => { };
    public Action<EcuLocationRowViewModel> PickKey { get; init; } = static _ => { };
    public Action<EcuLocationRowViewModel> PickKek { get; init; } = static _ => { };
    public Action<EcuLocationRowViewModel> ClearKek { get; init; } = static _ => { };
    public Action<EcuLocationRowViewModel> ReviewTag { get; init; } = static _ => { };
    public Action<EcuLocationRowViewModel> ClearAssignment { get; init; } = static _ => { };
    public Action<EcuLocationRowViewModel, string> SetWiiOverride { get; init; } = static (_, _) => { };
    public Action<EcuLocationRowViewModel, string> SetDecryptLocOverride { get; init; } = static (_, _) => { };
    /// <summary>
    /// Async defaults return a completed task, so awaiting an unset action finishes immediately.
    /// </summary>
    public Func<EcuLocationRowViewModel, Task> FillToEcuAsync { get; init; } = static _ => Task.CompletedTask;
    public Func<EcuLocationRowViewModel, Task> SendToSklAsync { get; init; } = static _ => Task.CompletedTask;
}
