/*
 * Holds the packet padding setting, which defaults to 16, and reads or writes it as a
 * 'network_tuning_settings' tag block.
 */
using System;

using FileInterface;

namespace FrameControl.Networking.Thunderbolt.Settings
{
    public class ThunderboltNetworkTuningSettings
    {
        public int PacketPadding;

        public ThunderboltNetworkTuningSettings()
        {
            this.PacketPadding = 16;
        }

        public ThunderboltNetworkTuningSettings(TagReaderDataTypes Reader)
        {
            PacketPadding = 16;
            bool donereading = false;
            // Reading ends on a failed read, an invalid result or the end tag. Tags other than
            // packet_padding are skipped without a message, and a missing packet_padding keeps the
            // default of 16.
            while (!donereading)
            {
                donereading = !Reader.ReadNextTag();

                TagResults tr = Reader.Results;
                if (tr.ResultValid)
                {
                    if (tr.Tag.Equals("/network_tuning_settings"))
                    {
                        donereading = true;
                    }
                    else if (tr.Tag.Equals("packet_padding"))
                    {
                        this.PacketPadding = tr.IntResult;

                    }
                }
                else
                {
                    donereading = true;
                }
            }
        }

        public void Save(TagReader trReader)
        {
            // Writes the same tag names the reading constructor looks for, so a saved value reads
            // back.
            trReader.SaveTagRoot("network_tuning_settings", true);
            trReader.SaveTag("packet_padding", this.PacketPadding.ToString());
            trReader.SaveTagRoot("network_tuning_settings", false);

        }
    }

}
