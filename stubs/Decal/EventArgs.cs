// Stand-in for the Decal plug-in host (see README.md): the event arguments the plug-in's
// handlers name. Those the plug-in only names carry nothing.
namespace Decal.Adapter.Wrappers
{
    using System;

    public class ApproachVendorEventArgs : EventArgs
    {
        public ApproachVendorEventArgs(int merchantId, Vendor vendor)
        {
            this.MerchantId = merchantId;
            this.Vendor = vendor;
        }

        public int MerchantId { get; private set; }

        public Vendor Vendor { get; private set; }
    }

    public class SpellbookEventArgs : EventArgs
    {
        public SpellbookEventArgs(AddRemoveEventType type, int spellId)
        {
            this.Type = type;
            this.Id = spellId;
        }

        public AddRemoveEventType Type { get; private set; }

        public int Id { get; private set; }
    }

    public class LogoffEventArgs : EventArgs { }

    public class AcceptTradeEventArgs : EventArgs { }

    public class AddTradeItemEventArgs : EventArgs { }

    public class ChangeObjectEventArgs : EventArgs { }

    public class CreateObjectEventArgs : EventArgs { }

    public class DeclineTradeEventArgs : EventArgs { }

    public class EndTradeEventArgs : EventArgs { }

    public class EnterTradeEventArgs : EventArgs { }

    public class FailToAddTradeItemEventArgs : EventArgs { }

    public class MoveObjectEventArgs : EventArgs { }

    public class ReleaseObjectEventArgs : EventArgs { }

    public class ResetTradeEventArgs : EventArgs { }

    public class SpellCastEventArgs : EventArgs { }

    public class ChangeEnchantmentsEventArgs : EventArgs { }

    public class ChangeFellowshipEventArgs : EventArgs { }

    public class ChangePlayerEventArgs : EventArgs { }

    public class ChangePortalModeEventArgs : EventArgs { }

    public class SettingsEventArgs : EventArgs { }

    public class ChangeShortcutEventArgs : EventArgs { }

    public class ChangeSpellbarEventArgs : EventArgs { }

    public class ChangeVitalEventArgs : EventArgs { }

    public class ChangeExperienceEventArgs : EventArgs { }

    public class DeathEventArgs : EventArgs { }

    public class LoginEventArgs : EventArgs { }

    public class StatusMessageEventArgs : EventArgs { }
}
