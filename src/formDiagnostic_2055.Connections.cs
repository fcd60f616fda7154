/*
 * Runs EtherNet/IP connections to the module at _ipAddress in two modes that share the send and
 * receive buffers and the counters. Explicit mode connects over TCP, registers a session and sends
 * a Forward Open through SendRRData. After that, timerSystem sends a saved request every 100 ms as
 * SendUnitData, and the Class 3 disconnect sends the Forward Close. I/O mode opens a Class 1
 * connection the same way; then timerSystem sends an output frame over UDP each RPI while
 * timerReceive parses the input frames. eipConnectedState picks what each timerSystem tick does,
 * so an open handler must set it first.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2055 : Form
    {

        /// <summary>
        /// Each tick does one exchange, chosen by eipConnectedState. In ExplictMessage it sends the
        /// saved request over TCP and parses the reply that SendEncapsulation leaves in
        /// ReceiveMsgBufer. In IOMessage it only sends one output frame over UDP and leaves the
        /// inputs to timerReceive. Unconnected ticks do nothing. The structs declared here start
        /// zeroed on every tick, so no field carries over from an earlier exchange.
        /// </summary>
        private void timerSystem_Tick(object sender, EventArgs e)
        {
            UInt16 itemCount = 0;
            UInt32 connectionID = 0;
            CommonPacketFormat addressCommonPacket = new CommonPacketFormat();
            CommonPacketFormat dataCommonPacket = new CommonPacketFormat();
            CIPResposeFormat CIPresponse = new CIPResposeFormat();
            EncapsulationHeader encapsulationHeader = new EncapsulationHeader();
            CommandSpecificData commandSpecificData = new CommandSpecificData();
            
            switch (eipConnectedState)
            {
                case ConnectedState.ExplictMessage:

                    // The count is bumped before each request so consecutive requests differ. The
                    // reply overwrites it further down, so the next tick continues from the value
                    // the module echoed.
                    eipSequenceCount++;
                    // Working on a copy keeps ExplictMessageBuffer untouched as the template for
                    // later ticks.
                    SendMsgBufer = new Byte[ExplictMessageBuffer.Length];
                    Buffer.BlockCopy(ExplictMessageBuffer, 0, SendMsgBufer, 0, ExplictMessageBuffer.Length);
                    // Layers are added from the inside out, each Combine putting the new part in
                    // front: sequence count, data item header, connection ID, address item header,
                    // and last the item count. Example: an 8-byte request plus the 2-byte count
                    // gives 10, which becomes the data item length set next.
                    SendMsgBufer = Combine(eipSequenceCount, SendMsgBufer);
                    dataCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.ConnectedDataItem;
                    // The length is taken here, before the connection ID and the headers are
                    // added, so it covers only the sequence count and the request.
                    dataCommonPacket.Length = (UInt16)SendMsgBufer.Length;
                    SendMsgBufer = Combine(dataCommonPacket, SendMsgBufer);
                    SendMsgBufer = Combine(eipO2TNetworkConnectionID, SendMsgBufer);
                    addressCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.ConnectedAddressItem;
                    // The connected address item holds just the 4-byte connection ID prepended two
                    // lines above, hence the fixed length.
                    addressCommonPacket.Length = 4;
                    SendMsgBufer = Combine(addressCommonPacket, SendMsgBufer);
                    itemCount = 2;
                    SendMsgBufer = Combine(itemCount, SendMsgBufer);
                    // SendUnitData carries the connected message inside the session registered at
                    // open.
                    SendEncapsulation(EncapsulationCommands.SendUnitData);

                    // eipEx == 1 marks a failed exchange. Failures are counted across ticks, and
                    // any exchange that gets through resets the count. Only the fifth failure in a
                    // row (eipTimeout reaching 5) closes the TCP socket, stops polling and
                    // re-enables the Class 1 group; earlier failures just skip this tick's
                    // parsing.
                    if (eipEx == 1)
                    {
                        eipEx = 0;
                        eipTimeout++;
                        if (eipTimeout > 4)
                        {
                            eipSocketTcp.Close();
                            eipConnectedState = ConnectedState.Unconnected;
                            timerSystem.Enabled = false;
                            gpClass1.Enabled = true;
                            tBStatus.Text += "\r\nFail to connect with the module.";
                        }
                        return;
                    }
                    // The count is cleared as soon as the exchange itself succeeds, even if the
                    // reply is rejected by the checks below.
                    eipTimeout = 0;

                    // The 24-byte encapsulation header must be present before it is mapped onto
                    // the struct. A shorter reply is reported and the tick ends without touching
                    // the data display.
                    if (ReceiveMsgBufer.Length < 24)  //Encapsulation Header 24 byte
                    {
                        tBStatus.Text += "\r\nResponse Encapsulation Header Length Error.";
                        return;
                    }
                    ////////////////////////////////////////////////////////////////////receive data
                    encapsulationHeader = (EncapsulationHeader)(BytesToStruct(ReceiveMsgBufer, encapsulationHeader.GetType()));
                    // Each parse step reads a struct from the front of ReceiveMsgBufer, and
                    // Separate drops those bytes so the next read starts right after it. The order
                    // of reads must follow the wire layout.
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeader));
                    // The header's Length field counts the bytes that follow it. A remainder
                    // shorter than that is treated as truncated, and the tick ends.
                    if (ReceiveMsgBufer.Length < encapsulationHeader.Length)
                    {
                        tBStatus.Text += "\r\nResponse CIP Length Error.";
                        return;
                    }
                    commandSpecificData = (CommandSpecificData)(BytesToStruct(ReceiveMsgBufer, commandSpecificData.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificData));
                    // The reply must echo the command, the session handle from RegisterSession and
                    // the SenderContext that was sent. It must also carry success status and zero
                    // options and interface handle. Anything else is reported, and the tick ends
                    // without updating the display.
                    if ((encapsulationHeader.Command != (UInt16)(EncapsulationCommands.SendUnitData))
                            || (encapsulationHeader.SessionHandle != eipSessionHandle)
                            || (encapsulationHeader.Status != (UInt32)GeneralStatusCode.Success)
                            || (encapsulationHeader.SenderContext != SenderContext)
                            || (encapsulationHeader.Options != 0)
                            || (commandSpecificData.InterfaceHandle != 0))
                    {
                        tBStatus.Text += "\r\nResponse SendUnitData Error.";
                        return;
                    }
                    ///////////////////////////////////////////////////////////////////////////////
                    itemCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, itemCount.GetType()));
                    // The reply mirrors the request layout: item count, connected address item
                    // with the connection ID, data item header, sequence count, then the CIP
                    // response header and data.
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemCount));

                    addressCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, addressCommonPacket.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCommonPacket));

                    // The connection ID is read only to step past it; it is not compared with the
                    // connection that was opened.
                    connectionID = (UInt32)(BytesToStruct(ReceiveMsgBufer, connectionID.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(connectionID));

                    dataCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, dataCommonPacket.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCommonPacket));

                    // The echoed count replaces eipSequenceCount, which the next tick increments
                    // before sending.
                    eipSequenceCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, eipSequenceCount.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(eipSequenceCount));

                    // The data box is cleared on every reply that passes the checks, so it shows
                    // only the latest poll.
                    tbxCommonPacket.Text = "";
                    tbxCommonPacket.AppendText("Sequence Count: " + eipSequenceCount.ToString("D")  + "\r\n");
                    CIPresponse = (CIPResposeFormat)(BytesToStruct(ReceiveMsgBufer, CIPresponse.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPresponse));

                    // The response header is appended to tbxCIPResponse only while the echoed
                    // count is below 2. The count is reset to 0 at open and the first request
                    // carries 1, so normally just the first poll adds it; after the UInt16 count
                    // wraps, it is appended once more.
                    if (eipSequenceCount < 2)
                    {
                        tbxCIPResponse.AppendText("\r\n");
                        ShowCIPResponseMessage(tbxCIPResponse, CIPresponse);
                    }

                    // General status 0 means the bytes after the response header are the requested
                    // data. Any other status clears tbxCIPResponse, shows the header, and dumps
                    // the additional status bytes instead.
                    if (CIPresponse.GeneralStatus == 0)
                    {
                        Byte[] ResponseData;
                        // The data item length covers the sequence count, response header,
                        // additional status and data, so the data is what remains after
                        // subtracting the first three. Example: item length 14 with a 4-byte
                        // response header and no additional status leaves 14 − 2 − 0 − 4 = 8
                        // bytes.
                        Int32 DataLength = dataCommonPacket.Length - Marshal.SizeOf(eipSequenceCount) - CIPresponse.SizeofAdditionalStatus - Marshal.SizeOf(CIPresponse);
                        // A negative result, or one longer than what was received, means the
                        // lengths disagree, so no data is shown.
                        if (DataLength < 0 || DataLength > ReceiveMsgBufer.Length)
                        {
                            tBStatus.Text += "\r\nResponse CIP Length Error.";
                            return;
                        }
                        ResponseData = new Byte[DataLength];
                        Buffer.BlockCopy(ReceiveMsgBufer, 0, ResponseData, 0, DataLength);
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, DataLength);
                        tbxCommonPacket.AppendText("Data: ");
                        ShowCommandSpecificData(tbxCommonPacket, ResponseData);
                    }
                    else
                    {
                        tbxCIPResponse.Text = "";
                        tbxCIPResponse.AppendText("CIP Response Error!! \r\n");
                        ShowCIPResponseMessage(tbxCIPResponse, CIPresponse);
                        tbxCommonPacket.AppendText("Response Data: ");
                        // The dump stops at SizeofAdditionalStatus bytes or at the end of the
                        // received data, whichever comes first, so a short reply cannot index past
                        // the buffer.
                        for (Int32 j = 0; j < CIPresponse.SizeofAdditionalStatus && j < ReceiveMsgBufer.Length; j++)
                        {
                            tbxCommonPacket.AppendText(ReceiveMsgBufer[j].ToString("X2") + " ");
                        }
                        tbxCommonPacket.AppendText("\r\n");
                    }
                    break;
                // Builds one output frame per tick and sends it without waiting for a reply; the
                // module's input frames are read separately by timerReceive.
                case ConnectedState.IOMessage:

                    // eipSequenceNumber is shared with ReceiveIOMessage, which overwrites it with
                    // the number in each received frame. The next send therefore continues from
                    // the last number received plus one.
                    eipSequenceNumber++;
                    tbxOutputCount.Text = (eipSequenceCount).ToString("D");
                    // A value of 1 in the run/idle header marks the outputs as run rather than
                    // idle.
                    eipRunIdleHandler = 1;
                    // The address item carries the O->T connection ID followed by the sequence
                    // number. Its length is taken from the bytes built here rather than being
                    // fixed.
                    SendMsgBufer = Combine(eipO2TNetworkConnectionID, eipSequenceNumber);
                    addressCommonPacket.TypeID = 0x8002;
                    addressCommonPacket.Length = (UInt16)(SendMsgBufer.Length);
                    SendMsgBufer = Combine(addressCommonPacket, SendMsgBufer);
                    dataCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.ConnectedDataItem;
                    // The data length is the output size plus 6: the 2-byte sequence count and the
                    // 4-byte run/idle header appended next. This matches the O->T size given in
                    // the Forward Open. Example: 8 output bytes give 14. The box is re-read every
                    // tick but is disabled while connected, so the value stays as opened.
                    dataCommonPacket.Length = (UInt16)(Int32.Parse(tbxOutputSize.Text, System.Globalization.NumberStyles.Number) + 6);
                    // Unlike the explicit branch, this frame is built front to back. The data item
                    // header, sequence count, run/idle header and output bytes are appended after
                    // the address part, and only the item count goes in front.
                    SendMsgBufer = Combine(SendMsgBufer, dataCommonPacket);
                    SendMsgBufer = Combine(SendMsgBufer, eipSequenceCount);
                    SendMsgBufer = Combine(SendMsgBufer, eipRunIdleHandler);
                    // eipConnectionData holds the output bytes, sized to the output size when the
                    // connection was opened.
                    SendMsgBufer = Combine(SendMsgBufer, eipConnectionData);
                    itemCount = 2;
                    SendMsgBufer = Combine(itemCount, SendMsgBufer);
                    // Sent over UDP to port 2222 of the module; SendTo returns without waiting for
                    // any answer.
                    eipSocketUdp.SendTo(SendMsgBufer, SendMsgBufer.Length, SocketFlags.None, eipIPEndPointUdp);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the parsed common packet fields of one received I/O frame, one per line. The
        /// caller clears the box first, so it shows only the latest frame.
        /// </summary>
        private void ShowCommonPacketMessage(
                                TextBox textBox,
                                UInt16 itemCount,
                                CommonPacketFormat addressCP,
                                UInt32 connectID,
                                UInt32 seqNumber,
                                CommonPacketFormat dataCP,
                                UInt16 seqCount
                                )
        {
            textBox.AppendText("Item Count: " + itemCount.ToString() + "\r\n");
            textBox.AppendText("Address Type ID: 0x" + addressCP.TypeID.ToString("X2") + "\r\n");
            textBox.AppendText("Address Length: " + addressCP.Length.ToString("D") + "(byte)\r\n");
            textBox.AppendText("Connection Identifier: 0x" + connectID.ToString("X2") + "\r\n");
            textBox.AppendText("Sequence Number: " + seqNumber.ToString("D") + "\r\n");
            textBox.AppendText("Data Type ID: 0x" + dataCP.TypeID.ToString("X2") + "\r\n");
            textBox.AppendText("Data Length: " + dataCP.Length.ToString("D") + "\r\n");
            textBox.AppendText("Sequence Count: " + seqCount.ToString("D") + "\r\n");
        }

        /// <summary>
        /// Reads one I/O frame per tick. The receive blocks for at most the socket's
        /// ReceiveTimeout, which was set to one RPI at open.
        /// </summary>
        private void timerReceive_Tick(object sender, EventArgs e)
        {
            ReceiveIOMessage();
            return;
        }

        /// <summary>
        /// Receives one input frame, parses it in wire order, and updates the input count, the
        /// packet text and the input table. Any exception, whether a receive timeout or a parse
        /// error, is counted in eipTimeout, and a good frame resets the count. The third failure in
        /// a row closes both sockets, stops all three timers and unlocks the Class 1 settings.
        /// </summary>
        private void ReceiveIOMessage()
        {
            UInt16 itemCount = 0;
            Int32 ioDataLen;
            UInt32 connectionID = 0;
            CommonPacketFormat addressCommonPacket = new CommonPacketFormat();
            CommonPacketFormat dataCommonPacket = new CommonPacketFormat();
            UInt16 seqCount = 0;

            // A fresh buffer is allocated because the previous call left ReceiveMsgBufer trimmed
            // by Separate. 65535 bytes holds any UDP payload. The byte count from ReceiveFrom is
            // not used, so parsing relies on the lengths inside the frame.
            ReceiveMsgBufer = new Byte[65535];
            // ep starts as the module's endpoint and is overwritten with the frame's sender; the
            // sender is not checked.
            EndPoint ep = eipIPEndPointUdp;
            try
            {
                // Throws a SocketException when nothing arrives within ReceiveTimeout; the catch
                // below counts that as a miss.
                eipSocketUdp.ReceiveFrom(ReceiveMsgBufer, ref ep);

                itemCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, itemCount.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemCount));

                addressCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, addressCommonPacket.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCommonPacket));

                connectionID = (UInt32)(BytesToStruct(ReceiveMsgBufer, connectionID.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(connectionID));

                // The received sequence number goes into the shared eipSequenceNumber, which the
                // next output frame increments and sends.
                eipSequenceNumber = (UInt32)(BytesToStruct(ReceiveMsgBufer, eipSequenceNumber.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(eipSequenceNumber));

                dataCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, dataCommonPacket.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCommonPacket));

                seqCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, seqCount.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(seqCount));

                // The module's 2-byte sequence count is shown as the input count.
                tbxInputCount.Text = seqCount.ToString("D");

                tbxCommonPacket.Text = "";
                ShowCommonPacketMessage(tbxCommonPacket, itemCount, addressCommonPacket, connectionID, eipSequenceNumber, dataCommonPacket, seqCount);

                // The data item length includes the 2-byte sequence count, so removing it leaves
                // the input bytes. Example: with 8 input bytes the item length is 10, and 8 bytes
                // are shown.
                ioDataLen = dataCommonPacket.Length - Marshal.SizeOf(seqCount);

                // The input bytes are read from the front of what is left after the sequence
                // count.
                ShowInputData(ioDataLen, ReceiveMsgBufer);
                // A good frame clears the miss count, so only consecutive misses lead to the
                // shutdown below.
                eipTimeout = 0;
            }
            catch (Exception)
            {
                eipTimeout++;
                // The third miss in a row closes both sockets, stops the timers and unlocks the
                // Class 1 inputs so a new connection can be opened. No Forward Close is sent.
                if (eipTimeout > 2)
                {
                    eipSocketUdp.Close();
                    eipSocketTcp.Close();
                    buttonDisConnectForClass1.Enabled = false;
                    buttonClass1.Enabled = true;
                    eipConnectedState = ConnectedState.Unconnected;
                    timerSystem.Enabled = false;
                    timerReceive.Enabled = false;
                    timerNOP.Enabled = false;
                    tbxConnectClass.Enabled = true;
                    tbxConnectInstance.Enabled = true;
                    tbxOutputPoint.Enabled = true;
                    tbxInputPoint.Enabled = true;
                    tbxOutputSize.Enabled = true;
                    tbxInputSize.Enabled = true;
                    tBStatus.Text += "\r\nFail to connect with the module.";
                }
            }
        }

        /// <summary>
        /// Writes each byte as two hex digits and a space, with no line break; an empty array
        /// writes nothing.
        /// </summary>
        private void ShowCommandSpecificData(TextBox textBox, Byte[] data)
        {
            for (Int32 j = 0; j < data.Length; j++)
            {
                textBox.AppendText(data[j].ToString("X2") + " ");
            }
        }

        /// <summary>
        /// Appends the reply service, general status and additional status size, one per line,
        /// after whatever the box already holds.
        /// </summary>
        private void ShowCIPResponseMessage(TextBox textBox, CIPResposeFormat CIPResponse)
        {
            textBox.AppendText("Reply Service: 0x" + CIPResponse.RService.ToString("X2") + "\r\n");
            textBox.AppendText("General Status: 0x" + CIPResponse.GeneralStatus.ToString("X2") + "\r\n");
            textBox.AppendText("Additional Status Size: " + CIPResponse.SizeofAdditionalStatus.ToString("D") + "(word)\r\n");
        }

        /// <summary>
        /// Shows the fields of a successful Forward Open reply. The API values are the actual
        /// packet intervals in microseconds, and the application reply bytes follow in hex.
        /// </summary>
        private void ShowSuccessfulForwardOpenResponseMessage(TextBox textBox, ForwardOpenResponseCommandSpecificData response, Byte[] applicationReply)
        {
            textBox.AppendText("O->T Connection ID: 0x" + response.O2TNetworkConnectionID.ToString("X8") + "\r\n");
            textBox.AppendText("T->O Connection ID: 0x" + response.T2ONetworkConnectionID.ToString("X8") + "\r\n");
            textBox.AppendText("Connection Serial Number: 0x" + response.ConnectionSerialNumber.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Vendor ID: 0x" + response.OVendorID.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Serial Number: 0x" + response.OSerialNumber.ToString("X8") + "\r\n");
            textBox.AppendText("O->T API: " + response.O2TAPI.ToString("D") + "(us)\r\n");
            textBox.AppendText("T->O API: " + response.T2OAPI.ToString("D") + "(us)\r\n");
            textBox.AppendText("Application Reply Size: " + response.ApplicationReplySize.ToString("D") + "(word)\r\n");
            textBox.AppendText("Application Reply: ");
            ShowCommandSpecificData(textBox, applicationReply);
            textBox.AppendText("\r\n");
        }

        /// <summary>
        /// Shows a successful Forward Close reply: the connection serial number, vendor ID and
        /// originator serial number echoed back, then any application reply bytes.
        /// </summary>
        private void ShowSuccessfulForwardCloseResponseMessage(TextBox textBox, ForwardCloseResponseCommandSpecificData response, Byte[] applicationReply)
        {
            textBox.AppendText("Connection Serial Number: 0x" + response.ConnectionSerialNumber.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Vendor ID: 0x" + response.OVendorID.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Serial Number: 0x" + response.OSerialNumber.ToString("X8") + "\r\n");
            textBox.AppendText("Application Reply Size: " + response.ApplicationReplySize.ToString("D") + "(word)\r\n");
            textBox.AppendText("Application Reply: ");
            ShowCommandSpecificData(textBox, applicationReply);
            textBox.AppendText("\r\n");
        }

        /// <summary>
        /// The callers pass "Open" or "Close" as forward, which names the service in the heading.
        /// The remaining path size is in words.
        /// </summary>
        private void ShowUnsuccessfulForwardResponseMessage(TextBox textBox, UnsuccessfulForwardResponseCommandSpecificData response, String forward)
        {
            textBox.AppendText("Forward " + forward + " Failed\r\n");
            textBox.AppendText("Connection Serial Number: 0x" + response.ConnectionSerialNumber.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Vendor ID: 0x" + response.OVendorID.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Serial Number: 0x" + response.OSerialNumber.ToString("X8") + "\r\n");
            textBox.AppendText("Remaining Path Size: " + response.RemainingPathSize.ToString("D") + "(word)\r\n");
        }

        /// <summary>
        /// Writes each input byte as two hex digits into the input table, 15 bytes a row.
        /// </summary>
        private void ShowInputData(Int32 size, Byte[] data)
        {
            // Byte i goes to row i / 15, column i % 15; for example, byte 17 lands in row 1,
            // column 2. The table must already have enough rows for size bytes, and size must not
            // exceed the length of data.
            for (Int32 i = 0; i < size; i++)
            {
                inDataTable.Rows[i / 15][i % 15] = data[i].ToString("X2");
            }
        }

        /// <summary>
        /// Opens an explicit connection in this order: TCP connect, RegisterSession, build and save
        /// the poll request, then send a Forward Open through SendRRData. On success, timerSystem
        /// switches to polling every 100 ms with the saved request. On a failure after the connect,
        /// the TCP socket is closed and eipConnectedState is left unchanged.
        /// </summary>
        private void buttonClass3_Click(object sender, EventArgs e)
        {
            // Explicit Message
            tbxCIPResponse.Text = "";
            tbxCommonPacket.Text = "";
            UInt16 itemCount = 0;
            CommonPacketFormat noAddressCommonPacket = new CommonPacketFormat();
            CommonPacketFormat dataCommonPacket = new CommonPacketFormat();
            CIPRequestFormat CIPRequest = new CIPRequestFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            PathData classPathData = new PathData();
            PathData InstancePathData = new PathData();
            PathData otherPathData = new PathData();
            EncapsulationHeader encapsulationHeader = new EncapsulationHeader();
            CommandSpecificData commandSpecificData = new CommandSpecificData();
            ForwardOpenRequestCommandSpecificData forwardOpenRequestCommandSpecificData = new ForwardOpenRequestCommandSpecificData();
            ForwardOpenResponseCommandSpecificData forwardOpenResponseCommandSpecificData = new ForwardOpenResponseCommandSpecificData();
            UnsuccessfulForwardResponseCommandSpecificData unsuccessfulForwardResponseCommandSpecificData = new UnsuccessfulForwardResponseCommandSpecificData();

            // 0xAF12 is TCP port 44818, the EtherNet/IP encapsulation port.
            eipIPEndPointTcp = new IPEndPoint(IPAddress.Parse(_ipAddress), 0xAF12);
            try
            {
                // A connect failure shows the exception text and returns before any session is
                // registered.
                eipSocketTcp = ConnectToserver(eipIPEndPointTcp, 100);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            //RegisterSession
            SendEncapsulation(EncapsulationCommands.RegisterSession);
            // RegisterSession must succeed before SendRRData can be used; if it fails, the socket
            // is closed and nothing else is sent.
            if (eipEx == 1)
            {
                eipEx = 0;
                System.Windows.Forms.MessageBox.Show("Register Session Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                eipSocketTcp.Close();
                return;
            }

            //Class
            CIPRequest.PathSize = 0;
            // PathSize counts words. The request template built next is saved in
            // ExplictMessageBuffer and reused unchanged on every poll: Get_Attribute_Single of
            // the input data (attribute 3) of the assembly that the Class 1 boxes name.
            CIPRequest.Service = 0x0E;
            CIPRequest.PathSize++;
            classPathData.Segment = 0x20;
            // Byte.Parse limits the class to 0–255 and throws on non-numeric text.
            classPathData.Value = Byte.Parse(tbxConnectClass.Text);
            SendMsgBufer = StructToBytes(classPathData);

            //Instance
            CIPRequest.PathSize++;
            InstancePathData.Segment = 0x24;
            InstancePathData.Value = Byte.Parse(tbxInputPoint.Text);

            SendMsgBufer = Combine(SendMsgBufer, InstancePathData);
            CIPRequest.PathSize++;

            //Connection Path
            otherPathData.Segment = 0x30;
            otherPathData.Value = 0x03;
            SendMsgBufer = Combine(SendMsgBufer, otherPathData);

            // The request header goes in front last, once PathSize has reached 3 for the three
            // path segments.
            SendMsgBufer = Combine(CIPRequest, SendMsgBufer);

            // Saved as the template that timerSystem_Tick copies on each poll; it is written only
            // here.
            ExplictMessageBuffer = new Byte[SendMsgBufer.Length];
            Buffer.BlockCopy(SendMsgBufer, 0, ExplictMessageBuffer, 0, SendMsgBufer.Length);

            // The Forward Open connection path is class 2, instance 1.
            // buttonDisConnectForClass3_Click sends the same two segment bytes in its Forward
            // Close.
            InstancePathData.Segment = 0x24;
            InstancePathData.Value = 0x001;

            classPathData.Segment = 0x20;
            classPathData.Value = 0x002;

            SendMsgBufer = Combine(classPathData, InstancePathData);

            // Two words for the two segments built just above.
            forwardOpenRequestCommandSpecificData.ConnectionPathSize = 0x002;
            forwardOpenRequestCommandSpecificData.TransportTypeTrigger = 0x0A3;
            forwardOpenRequestCommandSpecificData.T2ONetworkConnectionParameters = 0x43F4;
            forwardOpenRequestCommandSpecificData.O2TNetworkConnectionParameters = 0x43F4;
            forwardOpenRequestCommandSpecificData.Reserved1 = 0;
            forwardOpenRequestCommandSpecificData.Reserved2 = 0;
            forwardOpenRequestCommandSpecificData.Reserved3 = 0;
            forwardOpenRequestCommandSpecificData.ConnectionTimeoutMultiplier = 0x02;
            forwardOpenRequestCommandSpecificData.OSerialNumber = 1;
            forwardOpenRequestCommandSpecificData.OVendorID = 187;

            Random rd = new Random();
            // The cast keeps the low 16 bits of the random value. The serial number is saved in
            // eipConnectionSerialNumber because the Forward Close must repeat it, together with
            // the same vendor ID and originator serial number, to name this connection.
            forwardOpenRequestCommandSpecificData.ConnectionSerialNumber = (UInt16)rd.Next();
            eipConnectionSerialNumber = forwardOpenRequestCommandSpecificData.ConnectionSerialNumber;
            // Random.Next() returns 0 up to Int32.MaxValue − 1, so the cast keeps the value and
            // adding 1 for the O->T ID cannot overflow.
            forwardOpenRequestCommandSpecificData.T2ONetworkConnectionID = (UInt32)rd.Next();
            eipT2ONetworkConnectionID = forwardOpenRequestCommandSpecificData.T2ONetworkConnectionID;
            // The module's reply may assign its own O->T ID, and the ID from the reply is the one
            // later messages use.
            forwardOpenRequestCommandSpecificData.O2TNetworkConnectionID = forwardOpenRequestCommandSpecificData.T2ONetworkConnectionID + 1;
            forwardOpenRequestCommandSpecificData.Time_out_tick = 0x0F0;  // 240 ticks
            forwardOpenRequestCommandSpecificData.Time_tick = 10;
            // From here the Forward Open is wrapped from the inside out: the request data goes in
            // front of the path, then instance 1 and class 6 of the Connection Manager, the
            // request header, the data item, the null address item and the item count.
            SendMsgBufer = Combine(forwardOpenRequestCommandSpecificData, SendMsgBufer);

            InstancePathData.Segment = 0x24;
            InstancePathData.Value = 0x001;
            SendMsgBufer = Combine(InstancePathData, SendMsgBufer);

            classPathData.Segment = 0x20;
            classPathData.Value = 0x006;// Connection Manager
            SendMsgBufer = Combine(classPathData, SendMsgBufer);

            // The Forward Open goes to the Connection Manager's instance 1 through a two-word
            // path.
            CIPRequest.Service = 0x054;      //fixed
            CIPRequest.PathSize = 0x002;     //2 word
            SendMsgBufer = Combine(CIPRequest, SendMsgBufer);

            // The Forward Open travels before any connection exists, so it uses an unconnected
            // data item, a null address item and SendRRData.
            dataCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.UnconnectedDataItem;
            dataCommonPacket.Length = (UInt16)SendMsgBufer.Length;
            SendMsgBufer = Combine(dataCommonPacket, SendMsgBufer);

            noAddressCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.NullAddressItem;
            noAddressCommonPacket.Length = 0;
            SendMsgBufer = Combine(noAddressCommonPacket, SendMsgBufer);

            itemCount = 2;
            SendMsgBufer = Combine(itemCount, SendMsgBufer);

            // The SendRRData reply is parsed below from ReceiveMsgBufer in wire order.
            SendEncapsulation(EncapsulationCommands.SendRRData);
            if (eipEx == 1)
            {
                eipEx = 0;
                System.Windows.Forms.MessageBox.Show("SendRRData Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                eipSocketTcp.Close();
                return;
            }

            encapsulationHeader = (EncapsulationHeader)(BytesToStruct(ReceiveMsgBufer, encapsulationHeader.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeader));

            commandSpecificData = (CommandSpecificData)(BytesToStruct(ReceiveMsgBufer, commandSpecificData.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificData));

            // The same echo checks as in the poll loop apply; any mismatch closes the socket
            // before the CIP reply is read.
            if ((encapsulationHeader.Command != (UInt16)(EncapsulationCommands.SendRRData))
                || (encapsulationHeader.SessionHandle != eipSessionHandle)
                || (encapsulationHeader.Status != (UInt32)GeneralStatusCode.Success)
                || (encapsulationHeader.SenderContext != SenderContext)
                || (encapsulationHeader.Options != 0)
                || (commandSpecificData.InterfaceHandle != 0))
            {
                System.Windows.Forms.MessageBox.Show("Response Encapsulation Header Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                eipSocketTcp.Close();
                return;
            }
            itemCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, itemCount.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemCount));

            noAddressCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, noAddressCommonPacket.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(noAddressCommonPacket));

            dataCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, dataCommonPacket.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCommonPacket));

            CIPResponse = (CIPResposeFormat)(BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
            // Status 0 means the Forward Open was accepted and the body is the success reply.
            // Otherwise the body has the shorter failure layout.
            if (CIPResponse.GeneralStatus == 0)
            {
                forwardOpenResponseCommandSpecificData = (ForwardOpenResponseCommandSpecificData)(BytesToStruct(ReceiveMsgBufer, forwardOpenResponseCommandSpecificData.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(forwardOpenResponseCommandSpecificData));
                // Every poll addresses its connected address item with this O->T ID chosen by the
                // module.
                eipO2TNetworkConnectionID = forwardOpenResponseCommandSpecificData.O2TNetworkConnectionID;
                // The application reply size counts 16-bit words, so 3 words become 6 bytes. A
                // size larger than what was received closes the socket and ends the open here.
                Int32 ApplicationReplyLength = forwardOpenResponseCommandSpecificData.ApplicationReplySize * 2;
                if (ApplicationReplyLength < 0 || ApplicationReplyLength > ReceiveMsgBufer.Length)
                {
                    System.Windows.Forms.MessageBox.Show("Response Length Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    eipSocketTcp.Close();
                    return;
                }
                Byte[] ApplicationReply = new Byte[ApplicationReplyLength];
                // A zero size leaves ApplicationReply empty and skips the copy.
                if (ApplicationReplyLength > 0)
                {
                    Buffer.BlockCopy(ReceiveMsgBufer, 0, ApplicationReply, 0, ApplicationReplyLength);
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, ApplicationReplyLength);
                }
                tbxCIPResponse.Text = "";
                ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);
                ShowSuccessfulForwardOpenResponseMessage(tbxCIPResponse, forwardOpenResponseCommandSpecificData, ApplicationReply);
                // The Class 1 group is disabled while explicit polling runs, so the two connection
                // types are not opened together from this form.
                gpClass1.Enabled = false;
                eipConnectedState = ConnectedState.ExplictMessage;
                // Polling starts at once with a fresh sequence count and failure count, so the
                // first tick sends count 1.
                timerSystem.Interval = 100;
                timerSystem.Enabled = true;
                eipSequenceCount = 0;
                eipTimeout = 0;
            }
            else
            {
                // The failure body carries the connection serial number, vendor ID, originator
                // serial number and remaining path size. The socket is then closed without
                // unregistering the session.
                unsuccessfulForwardResponseCommandSpecificData = (UnsuccessfulForwardResponseCommandSpecificData)(BytesToStruct(ReceiveMsgBufer, unsuccessfulForwardResponseCommandSpecificData.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(unsuccessfulForwardResponseCommandSpecificData));
                ShowUnsuccessfulForwardResponseMessage(tbxCIPResponse, unsuccessfulForwardResponseCommandSpecificData, "Open");
                eipSocketTcp.Close();
            }


        }

        /// <summary>
        /// Closes the explicit connection. In ExplictMessage state it sends a Forward Close over
        /// SendRRData and shows the reply; then it always stops polling and re-enables the
        /// settings. DisConnectBPR turns false on any failed step, and only while it stays true is
        /// the session unregistered and the TCP socket shut down. In any other state no Forward
        /// Close is sent, but the session teardown still runs.
        /// </summary>
        private void buttonDisConnectForClass3_Click(object sender, EventArgs e)
        {
            Boolean DisConnectBPR = true;
            UInt16 itemCount = 0;
            CommonPacketFormat noAddressCommonPacket = new CommonPacketFormat();
            CommonPacketFormat dataCommonPacket = new CommonPacketFormat();
            CIPRequestFormat CIPRequest = new CIPRequestFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            PathData classPathData = new PathData();
            PathData otherPathData = new PathData();
            EncapsulationHeader encapsulationHeader = new EncapsulationHeader();
            CommandSpecificData commandSpecificData = new CommandSpecificData();
            ForwardCloseRequestCommandSpecificData forwardCloseRequestCommandSpecificData = new ForwardCloseRequestCommandSpecificData();
            ForwardCloseResponseCommandSpecificData forwardCloseResponseCommandSpecificData = new ForwardCloseResponseCommandSpecificData();
            UnsuccessfulForwardResponseCommandSpecificData unsuccessfulForwardResponseCommandSpecificData = new UnsuccessfulForwardResponseCommandSpecificData();

            switch (eipConnectedState)
            {
                case ConnectedState.ExplictMessage:

                    // This path, class 2 instance 1, repeats the one the Class 3 Forward Open
                    // used. The variable names are swapped, but the bytes go out in the same
                    // order.
                    otherPathData.Segment = 0x20;
                    otherPathData.Value = 0x002;
                    classPathData.Segment = 0x24;
                    classPathData.Value = 0x01;
                    SendMsgBufer = Combine(otherPathData, classPathData);

                    forwardCloseRequestCommandSpecificData.Reserved = 0;
                    // Two words for the two segments of that path.
                    forwardCloseRequestCommandSpecificData.ConnectionPathSize = 0x002;
                    forwardCloseRequestCommandSpecificData.OSerialNumber = 1;
                    forwardCloseRequestCommandSpecificData.OVendorID = 187;
                    // The serial number saved at open, together with vendor ID 187 and originator
                    // serial 1, is how the module finds the connection to close.
                    forwardCloseRequestCommandSpecificData.ConnectionSerialNumber = eipConnectionSerialNumber;
                    forwardCloseRequestCommandSpecificData.Time_out_tick = 0x0F0;  // 240 ticks
                    forwardCloseRequestCommandSpecificData.Time_tick = 10;
                    SendMsgBufer = Combine(forwardCloseRequestCommandSpecificData, SendMsgBufer);

                    // The Forward Close data is then wrapped in instance 1 and class 6 of the
                    // Connection Manager, and in the request header.
                    classPathData.Segment = 0x20;
                    classPathData.Value = 0x006;     // Connection Manager
                    otherPathData.Segment = 0x24;
                    otherPathData.Value = 0x01;
                    SendMsgBufer = Combine(otherPathData, SendMsgBufer);
                    SendMsgBufer = Combine(classPathData, SendMsgBufer);
                    CIPRequest.Service = 0x04E;      //fixed
                    CIPRequest.PathSize = 0x002;     //2 word
                    SendMsgBufer = Combine(CIPRequest, SendMsgBufer);

                    dataCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.UnconnectedDataItem;
                    dataCommonPacket.Length = (UInt16)SendMsgBufer.Length;
                    SendMsgBufer = Combine(dataCommonPacket, SendMsgBufer);

                    noAddressCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.NullAddressItem;
                    noAddressCommonPacket.Length = 0;
                    SendMsgBufer = Combine(noAddressCommonPacket, SendMsgBufer);

                    itemCount = 2;
                    SendMsgBufer = Combine(itemCount, SendMsgBufer);

                    // A failed exchange sets DisConnectBPR false and leaves the switch, so neither
                    // UnRegisterSession nor the socket close below runs.
                    SendEncapsulation(EncapsulationCommands.SendRRData);
                    if (eipEx == 1)
                    {
                        DisConnectBPR = false;
                        System.Windows.Forms.MessageBox.Show("SendRRData Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        eipEx = 0;
                        break;
                    }
                    encapsulationHeader = (EncapsulationHeader)(BytesToStruct(ReceiveMsgBufer, encapsulationHeader.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeader));

                    commandSpecificData = (CommandSpecificData)(BytesToStruct(ReceiveMsgBufer, commandSpecificData.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificData));
                    // The same echo checks as at open apply; a mismatch also skips the session
                    // teardown.
                    if ((encapsulationHeader.Command != (UInt16)(EncapsulationCommands.SendRRData))
                        || (encapsulationHeader.SessionHandle != eipSessionHandle)
                        || (encapsulationHeader.Status != (UInt32)GeneralStatusCode.Success)
                        || (encapsulationHeader.SenderContext != SenderContext)
                        || (encapsulationHeader.Options != 0)
                        || (commandSpecificData.InterfaceHandle != 0))
                    {
                        DisConnectBPR = false;
                        System.Windows.Forms.MessageBox.Show("Response Encapsulation Header Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    }
                    itemCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, itemCount.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemCount));

                    noAddressCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, noAddressCommonPacket.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(noAddressCommonPacket));

                    dataCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, dataCommonPacket.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCommonPacket));

                    CIPResponse = (CIPResposeFormat)(BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType()));
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
                    tbxCIPResponse.Text = "";
                    ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);
                    // On success the Forward Close reply is shown. On failure the failure body is
                    // shown instead, and DisConnectBPR turns false.
                    if (CIPResponse.GeneralStatus == 0)
                    {
                        forwardCloseResponseCommandSpecificData = (ForwardCloseResponseCommandSpecificData)(BytesToStruct(ReceiveMsgBufer, forwardCloseResponseCommandSpecificData.GetType()));
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(forwardCloseResponseCommandSpecificData));
                        // Words are converted to bytes as at open. A size beyond the received
                        // bytes stops here and skips the teardown.
                        Int32 ApplicationReplyLength = forwardCloseResponseCommandSpecificData.ApplicationReplySize * 2;
                        if (ApplicationReplyLength < 0 || ApplicationReplyLength > ReceiveMsgBufer.Length)
                        {
                            DisConnectBPR = false;
                            System.Windows.Forms.MessageBox.Show("Response Length Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                        Byte[] ApplicationReply = new Byte[ApplicationReplyLength];
                        if (ApplicationReplyLength > 0)
                        {
                            Buffer.BlockCopy(ReceiveMsgBufer, 0, ApplicationReply, 0, ApplicationReplyLength);
                            ReceiveMsgBufer = Separate(ReceiveMsgBufer, ApplicationReplyLength);
                        }
                        ShowSuccessfulForwardCloseResponseMessage(tbxCIPResponse, forwardCloseResponseCommandSpecificData, ApplicationReply);
                    }
                    else
                    {
                        unsuccessfulForwardResponseCommandSpecificData = (UnsuccessfulForwardResponseCommandSpecificData)(BytesToStruct(ReceiveMsgBufer, unsuccessfulForwardResponseCommandSpecificData.GetType()));
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(unsuccessfulForwardResponseCommandSpecificData));
                        ShowUnsuccessfulForwardResponseMessage(tbxCIPResponse, unsuccessfulForwardResponseCommandSpecificData, "Close");
                        DisConnectBPR = false;
                    }
                    break;
                default:
                    break;
            }

            // The state and controls are reset whatever happened above, so polling stops even when
            // the close failed.
            eipConnectedState = ConnectedState.Unconnected;
            timerSystem.Enabled = false;
            tbxConnectClass.Enabled = true;
            tbxConnectInstance.Enabled = true;
            gpClass1.Enabled = true;
            // The session is unregistered and the socket shut down only when no step above failed.
            if (DisConnectBPR)
            {
                // UnRegisterSession travels over the same TCP connection, so it is sent before the
                // socket is shut down.
                SendEncapsulation(EncapsulationCommands.UnRegisterSession);
                // Shutdown, Disconnect and Close run in this order so the peer sees an orderly
                // close; an error from the remote side closing first is ignored, and the socket
                // is closed all the same.
                try
                {
                    eipSocketTcp.Shutdown(SocketShutdown.Both);
                    eipSocketTcp.Disconnect(false);
                    eipSocketTcp.Close();
                }
                catch (Exception)
                {
                    // I don't care this exception.
                }
                finally
                {
                    eipSocketTcp.Close();
                }
            }

        }

        /// <summary>
        /// Opens the cyclic I/O connection from the gpClass1 boxes: TCP connect, RegisterSession,
        /// then a Class 1 Forward Open. On success timerSystem sends the outputs each RPI over UDP
        /// and timerReceive reads the inputs.
        /// </summary>
        private void buttonClass1_Click(object sender, EventArgs e)
        {
            // The response boxes are cleared so only this attempt's output is shown.
            tbxCIPResponse.Text = "";
            tbxCommonPacket.Text = "";
            UInt16 itemCount = 0;
            CommonPacketFormat noAddressCommonPacket = new CommonPacketFormat();
            CommonPacketFormat dataCommonPacket = new CommonPacketFormat();
            CIPRequestFormat CIPRequest = new CIPRequestFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            PathData classPathData = new PathData();
            PathData InstancePathData = new PathData();
            EncapsulationHeader encapsulationHeader = new EncapsulationHeader();
            CommandSpecificData commandSpecificData = new CommandSpecificData();
            ForwardOpenRequestCommandSpecificData forwardOpenRequestCommandSpecificData = new ForwardOpenRequestCommandSpecificData();
            ForwardOpenResponseCommandSpecificData forwardOpenResponseCommandSpecificData = new ForwardOpenResponseCommandSpecificData();
            UnsuccessfulForwardResponseCommandSpecificData unsuccessfulForwardResponseCommandSpecificData = new UnsuccessfulForwardResponseCommandSpecificData();
            // Sizes and RPI are parsed before any network step, so bad text throws here before a
            // socket is opened. NumberStyles.Number accepts group separators and a sign, and a
            // negative RPI throws.
            Int32 outputSize = Int32.Parse(tbxOutputSize.Text, System.Globalization.NumberStyles.Number);
            Int32 inputSize = Int32.Parse(tbxInputSize.Text, System.Globalization.NumberStyles.Number);
            // rpi is in milliseconds. It sets the Forward Open intervals, the UDP receive timeout
            // and the send timer interval.
            UInt32 rpi = UInt32.Parse(tbxRPIc1.Text, System.Globalization.NumberStyles.Number);

            // The same TCP encapsulation port as the Class 3 open.
            eipIPEndPointTcp = new IPEndPoint(IPAddress.Parse(_ipAddress), 0xAF12);
            try
            {
                eipSocketTcp = ConnectToserver(eipIPEndPointTcp, 100);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // RegisterSession must succeed before SendRRData; on failure the socket is closed and
            // nothing else is sent.
            SendEncapsulation(EncapsulationCommands.RegisterSession);
            if (eipEx == 1)
            {
                eipEx = 0;
                System.Windows.Forms.MessageBox.Show("Register Session Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                eipSocketTcp.Close();
                return;
            }

            // Connection path, 4 words: class, instance, output point, input point.
            SendMsgBufer = new Byte[] { 0x20, Byte.Parse(tbxConnectClass.Text), 0x24, Byte.Parse(tbxConnectInstance.Text),
                0x2C, Byte.Parse(tbxOutputPoint.Text), 0x2C, Byte.Parse(tbxInputPoint.Text) };

            // Four words for the four two-byte segments above. Byte.Parse limits each path value
            // to 0–255.
            forwardOpenRequestCommandSpecificData.ConnectionPathSize = 4;
            // Client, Class 1, cyclic trigger.
            forwardOpenRequestCommandSpecificData.TransportTypeTrigger = 0x01;
            // Point to point, fixed size; the O->T size adds the 2-byte sequence count and the
            // 4-byte run/idle header, the T->O size the sequence count alone.
            forwardOpenRequestCommandSpecificData.O2TNetworkConnectionParameters = (UInt16)(0x4000 | (outputSize + 6));
            // Example: 8 input bytes give 0x4000 | 10 = 0x400A, and 8 output bytes on the line
            // above give 0x400E.
            forwardOpenRequestCommandSpecificData.T2ONetworkConnectionParameters = (UInt16)(0x4000 | (inputSize + 2));
            // The RPI box is in milliseconds, the request in microseconds.
            forwardOpenRequestCommandSpecificData.O2TRPI = rpi * 1000;
            // Example: an RPI of 10 in the box gives 10000 µs in both directions.
            forwardOpenRequestCommandSpecificData.T2ORPI = rpi * 1000;
            forwardOpenRequestCommandSpecificData.ConnectionTimeoutMultiplier = 0x02;
            forwardOpenRequestCommandSpecificData.OSerialNumber = 1;
            forwardOpenRequestCommandSpecificData.OVendorID = 187;
            Random rd = new Random();
            // As in the Class 3 open, the cast keeps the low 16 bits, and the serial number is
            // saved in eipConnectionSerialNumber.
            forwardOpenRequestCommandSpecificData.ConnectionSerialNumber = (UInt16)rd.Next();
            eipConnectionSerialNumber = forwardOpenRequestCommandSpecificData.ConnectionSerialNumber;
            forwardOpenRequestCommandSpecificData.T2ONetworkConnectionID = (UInt32)rd.Next();
            eipT2ONetworkConnectionID = forwardOpenRequestCommandSpecificData.T2ONetworkConnectionID;
            forwardOpenRequestCommandSpecificData.O2TNetworkConnectionID = forwardOpenRequestCommandSpecificData.T2ONetworkConnectionID + 1;
            forwardOpenRequestCommandSpecificData.Time_out_tick = 0x0F0;  // 240 ticks
            forwardOpenRequestCommandSpecificData.Time_tick = 10;
            // The Forward Open data goes in front of the connection path. Each later Combine then
            // puts the next layer in front: instance 1 and class 6 of the Connection Manager, the
            // request header, the unconnected data item, the null address item and the item count.
            SendMsgBufer = Combine(forwardOpenRequestCommandSpecificData, SendMsgBufer);

            InstancePathData.Segment = 0x24;
            InstancePathData.Value = 0x001;
            SendMsgBufer = Combine(InstancePathData, SendMsgBufer);
            classPathData.Segment = 0x20;
            classPathData.Value = 0x006;// Connection Manager
            SendMsgBufer = Combine(classPathData, SendMsgBufer);
            CIPRequest.Service = 0x054;
            CIPRequest.PathSize = 0x002;
            SendMsgBufer = Combine(CIPRequest, SendMsgBufer);

            dataCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.UnconnectedDataItem;
            dataCommonPacket.Length = (UInt16)SendMsgBufer.Length;
            SendMsgBufer = Combine(dataCommonPacket, SendMsgBufer);
            noAddressCommonPacket.TypeID = (UInt16)CommonPacketFormat.CommonPacketItemIDNumber.NullAddressItem;
            noAddressCommonPacket.Length = 0;
            SendMsgBufer = Combine(noAddressCommonPacket, SendMsgBufer);
            itemCount = 2;
            SendMsgBufer = Combine(itemCount, SendMsgBufer);

            // The reply is parsed below from ReceiveMsgBufer in the same order as in
            // buttonClass3_Click.
            SendEncapsulation(EncapsulationCommands.SendRRData);
            if (eipEx == 1)
            {
                eipEx = 0;
                System.Windows.Forms.MessageBox.Show("SendRRData Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                eipSocketTcp.Close();
                return;
            }

            encapsulationHeader = (EncapsulationHeader)(BytesToStruct(ReceiveMsgBufer, encapsulationHeader.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeader));
            commandSpecificData = (CommandSpecificData)(BytesToStruct(ReceiveMsgBufer, commandSpecificData.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificData));
            // Mismatched echoes or a bad status close the socket before the CIP reply is read.
            if ((encapsulationHeader.Command != (UInt16)(EncapsulationCommands.SendRRData))
                || (encapsulationHeader.SessionHandle != eipSessionHandle)
                || (encapsulationHeader.Status != (UInt32)GeneralStatusCode.Success)
                || (encapsulationHeader.SenderContext != SenderContext)
                || (encapsulationHeader.Options != 0)
                || (commandSpecificData.InterfaceHandle != 0))
            {
                System.Windows.Forms.MessageBox.Show("Response Encapsulation Header Error", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                eipSocketTcp.Close();
                return;
            }
            itemCount = (UInt16)(BytesToStruct(ReceiveMsgBufer, itemCount.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemCount));
            noAddressCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, noAddressCommonPacket.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(noAddressCommonPacket));
            dataCommonPacket = (CommonPacketFormat)(BytesToStruct(ReceiveMsgBufer, dataCommonPacket.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCommonPacket));
            CIPResponse = (CIPResposeFormat)(BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType()));
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
            // Unlike the Class 3 open, the response header is shown before the status is checked,
            // so failed opens show it too.
            tbxCIPResponse.Text = "";
            ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);
            if (CIPResponse.GeneralStatus == 0)
            {
                forwardOpenResponseCommandSpecificData = (ForwardOpenResponseCommandSpecificData)(BytesToStruct(ReceiveMsgBufer, forwardOpenResponseCommandSpecificData.GetType()));
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(forwardOpenResponseCommandSpecificData));
                // Each output frame is addressed with the O->T ID that the module chose.
                eipO2TNetworkConnectionID = forwardOpenResponseCommandSpecificData.O2TNetworkConnectionID;
                // The word count becomes bytes and is capped at what was received, so a short
                // reply shows fewer bytes instead of aborting. ReceiveMsgBufer is not trimmed,
                // since nothing else is read from it.
                Int32 ApplicationReplyLength = Math.Min(forwardOpenResponseCommandSpecificData.ApplicationReplySize * 2, ReceiveMsgBufer.Length);
                Byte[] ApplicationReply = new Byte[ApplicationReplyLength];
                Buffer.BlockCopy(ReceiveMsgBufer, 0, ApplicationReply, 0, ApplicationReplyLength);
                ShowSuccessfulForwardOpenResponseMessage(tbxCIPResponse, forwardOpenResponseCommandSpecificData, ApplicationReply);

                // The module sends its inputs to port 2222 (0x8AE) of the address that this TCP
                // session comes from. A receive waits at most one RPI, so three misses in a row
                // mean three silent RPIs.
                eipSocketUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                eipSocketUdp.Bind(new IPEndPoint(((IPEndPoint)eipSocketTcp.LocalEndPoint).Address, 0x8AE));
                eipSocketUdp.ReceiveTimeout = (Int32)rpi;
                eipIPEndPointUdp = new IPEndPoint(IPAddress.Parse(_ipAddress), 0x8AE);
                // The output bytes start zeroed and are sent from this array every tick. Its
                // length matches the output size the frame header is computed from.
                eipConnectionData = new Byte[outputSize];
                // IOMessage makes timerSystem_Tick build output frames, while timerReceive reads
                // the inputs on its own ticks.
                eipConnectedState = ConnectedState.IOMessage;
                // Both counters start over for the new connection, so the first frame sent carries
                // sequence number 1.
                eipSequenceNumber = 0;
                eipTimeout = 0;
                // The send timer runs at the RPI, the same interval given to the module for O->T.
                timerSystem.Interval = (Int32)rpi;
                timerSystem.Enabled = true;
                timerReceive.Enabled = true;
                timerNOP.Enabled = true;
                // The settings that shaped the Forward Open stay locked until the connection is
                // torn down, so frame sizes keep matching what the module was told.
                buttonClass1.Enabled = false;
                tbxConnectClass.Enabled = false;
                tbxConnectInstance.Enabled = false;
                tbxOutputPoint.Enabled = false;
                tbxInputPoint.Enabled = false;
                tbxOutputSize.Enabled = false;
                tbxInputSize.Enabled = false;
                buttonDisConnectForClass1.Enabled = true;
            }
            else
            {
                // The failure body is shown but not trimmed from ReceiveMsgBufer, and the socket
                // is closed without unregistering the session.
                unsuccessfulForwardResponseCommandSpecificData = (UnsuccessfulForwardResponseCommandSpecificData)(BytesToStruct(ReceiveMsgBufer, unsuccessfulForwardResponseCommandSpecificData.GetType()));
                ShowUnsuccessfulForwardResponseMessage(tbxCIPResponse, unsuccessfulForwardResponseCommandSpecificData, "Open");
                eipSocketTcp.Close();
            }
        }

    }
}
