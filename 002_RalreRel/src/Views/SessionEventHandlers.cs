/*
 * Delegate signatures for changes to section content, removal of a section, and removal of a
 * session.
 */
using RalreRel.Models;

namespace RalreRel.Views 
{ 
    public delegate void SessionSectionContentChangedEventHandler(object parSender);
    public delegate void SessionSectionRemoveSectionEventHandler(object parSender);
    public delegate void SessionRemovedEventHandler(object parSender, OneSession parSesion);
}
