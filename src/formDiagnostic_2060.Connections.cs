/*
 * Drives the EtherNet/IP traffic of the diagnostic form. The Class 3 and Class 1 buttons open a
 * TCP session on port 44818 and register it. Each then sends a Connection Manager Forward Open
 * inside SendRRData and, on success, hands the connection to timers. Requests are built outermost
 * layer last with Combine: a leading value is prepended, and a buffer given first gets the value
 * appended. Replies are read front to back with BytesToStruct, then Separate strips the bytes just
 * read from ReceiveMsgBufer. eipConnectedState picks the timer path, eipTimeout counts failures in
 * a row, and the IDs and serial number taken from the Forward Open are reused by later frames and
 * by Forward Close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;

namespace EIPDIOUtility
{
    public partial class formDiagnostic_2060 : System.Windows.Forms.Form
    {
        #region System Timer

        /// <summary>
        /// Runs once per timerSystem interval: 100 ms for the explicit connection, the RPI for the
        /// I/O connection. The explicit branch sends and parses a full SendUnitData exchange on the
        /// calling thread. The I/O branch only sends one output frame, because timerReceive reads
        /// the inputs.
        /// </summary>
        private void timerSystem_Tick(object sender, System.EventArgs e)
        {
            ushort itemC = 0;
            uint conn = 0;
            CommonPacketFormat addressCP = new CommonPacketFormat(), dataCP = new CommonPacketFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            EncapsulationHeader encapsulationHeaderResponse = new EncapsulationHeader();
            CommandSpecificData commandSpecificDataResponse = new CommandSpecificData();

            // eipConnectedState is set by buttonClass3_Click or buttonClass1_Click and put back to
            // Unconnected by the teardown paths. Unconnected takes the default branch and sends
            // nothing.
            switch (eipConnectedState)
            {
                case ConnectedState.ExplictMessage:

                    // Sequence Count plus 1
                    //      Notice: Sequence Count is ushort
                    eipSequenceCount++; // it basically begins from 0
                    //----------------------------

                    SendMsgBufer = new byte[ExplictMessageBuffer.Length];
                    // Working on a copy keeps ExplictMessageBuffer as the bare request, so every
                    // tick starts from the same bytes.
                    Buffer.BlockCopy(ExplictMessageBuffer, 0, SendMsgBufer, 0, ExplictMessageBuffer.Length);
                    // Insert SequenceCount into SendMsgBufer
                    SendMsgBufer = Combine(eipSequenceCount, SendMsgBufer);
                    //----------------------------
                    dataCP.TypeID = 0xB1;
                    // The data item length is taken at this point, so it covers only the 2-byte
                    // sequence count and the request, not the connection ID or headers added after
                    // it.
                    dataCP.Length = (ushort)SendMsgBufer.Length;
                    SendMsgBufer = Combine(dataCP, SendMsgBufer);
                    // Insert Connection ID into SendMsgBufer
                    SendMsgBufer = Combine(eipO2TNetworkConnectionID, SendMsgBufer);
                    //----------------------------
                    addressCP.TypeID = 0xA1;
                    // Length 4 covers the connection identifier that was prepended just before
                    // this item.
                    addressCP.Length = 4;
                    SendMsgBufer = Combine(addressCP, SendMsgBufer);
                    // Two items, the connected address and the connected data, make up the common
                    // packet built above.
                    itemC = 0x02;// Item Count
                    SendMsgBufer = Combine(itemC, SendMsgBufer);
                    // Callers treat eipEx of 1 after SendEncapsulation as a failed exchange.
                    // Otherwise they parse ReceiveMsgBufer as the reply.
                    SendEncapsulation(EncapsulationCommands.SendUnitData);
                    //-----------------------------
                    if (eipEx == 1)
                    {
                        // The flag is cleared here, so the next tick judges its own exchange only.
                        eipEx = 0;
                        // eipTimeout counts failed exchanges in a row. The check is "> 4", so the
                        // fifth failure in a row tears down, about half a second at the 100 ms
                        // interval.
                        eipTimeout++;
                        if (eipTimeout > 4)
                        {
                            // Teardown closes the TCP socket, stops this timer and re-enables the
                            // Class 1 group that buttonClass3_Click disabled.
                            eipSocketTcp.Close();
                            eipConnectedState = ConnectedState.Unconnected;
                            timerSystem.Enabled = false;
                            gpClass1.Enabled = true;
                            tBStatus.Text += "\r\nFail to connect with the module.";
                        }
                        // A failed exchange returns before any parsing, whether or not the limit
                        // was reached.
                        return;
                    }
                    // One good exchange clears the failure count.
                    eipTimeout = 0;
                    // Fewer than 24 bytes cannot hold the encapsulation header that BytesToStruct
                    // reads next, so the reply is dropped before parsing.
                    if (ReceiveMsgBufer.Length < 24)
                    {
                        tBStatus.Text += "\r\nResponse Encapsulation Header Length Error.";
                        return;
                    }
                    // Convert ReceiveMsgBufer to encapsulationHeaderResponse strcut and check
                    encapsulationHeaderResponse = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer,
                        encapsulationHeaderResponse.GetType());
                    // Separate removes the header bytes, so every later read starts at offset 0 of
                    // the shortened buffer.
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeaderResponse));
                    //----------------------
                    if (ReceiveMsgBufer.Length < encapsulationHeaderResponse.Length)
                    {
                        // Response Packet bytes must greater or equal to length.
                        tBStatus.Text += "\r\nResponse CIP Length Error.";
                        return;
                    }
                    // Convert ReceiveMsgBufer to commandSpecificDataResponse strcut and check
                    commandSpecificDataResponse = (CommandSpecificData)BytesToStruct(ReceiveMsgBufer,
                        commandSpecificDataResponse.GetType());
                    // Only the interface handle of this block is checked below. The block is
                    // stripped so the common packet item count comes next.
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificDataResponse));
                    // To Confirm whether the SendUnitData response sent from Target to Originator is OK
                    if (encapsulationHeaderResponse.Command != (UInt16)EncapsulationCommands.SendUnitData ||
                        encapsulationHeaderResponse.SessionHandle != eipSessionHandle ||
                        encapsulationHeaderResponse.Status != 0 ||
                        encapsulationHeaderResponse.SenderContext != SenderContext ||
                        encapsulationHeaderResponse.Options != 0 ||
                        commandSpecificDataResponse.InterfaceHandle != 0)
                    {
                        tBStatus.Text += "\r\nResponse SendUnitData Error.";
                        return;
                    }
                    // Convert ReceiveMsgBufer to itemC, addressCP, conn, dataCP and check
                    itemC = (ushort)BytesToStruct(ReceiveMsgBufer, itemC.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemC));

                    addressCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, addressCP.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCP));

                    conn = (uint)BytesToStruct(ReceiveMsgBufer, conn.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(conn));

                    dataCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, dataCP.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCP));

                    // Overwrites eipSequenceCount with the count the module echoed, so the next
                    // tick's increment starts from that value.
                    eipSequenceCount = (ushort)BytesToStruct(ReceiveMsgBufer, eipSequenceCount.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(eipSequenceCount));

                    //---------------------
                    tbxCommonPacket.Text = "";
                    // tbxCommonPacket is cleared each tick, so it only ever shows the latest
                    // reply.
                    tbxCommonPacket.AppendText("Sequence Count: " + eipSequenceCount.ToString("D") + "\r\n");
                    //-------------------------

                    // Convert ReceiveMsgBufer to CIPResponse strcut and check whether routing is OK
                    CIPResponse = (CIPResposeFormat)BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
                    //----------------------
                    if (this.eipSequenceCount < 2)
                    {
                        this.tbxCIPResponse.AppendText("\r\n");
                        ShowCIPResponseMessage(this.tbxCIPResponse, CIPResponse);
                    }
                    // General status 0 means the reply carries attribute data. Any other value
                    // shows the error and its additional status bytes instead.
                    if (CIPResponse.GeneralStatus == 0)
                    {
                        // Example: a 12-byte data item, a 2-byte sequence count, additional status
                        // 0 and a 4-byte reply header would leave 6 data bytes to copy.
                        long dataSize =
                            dataCP.Length
                            - Marshal.SizeOf(eipSequenceCount)
                            - CIPResponse.SizeofAdditionalStatus
                            - Marshal.SizeOf(CIPResponse);
                        // A negative size (data item shorter than its headers) or one past the
                        // bytes received is rejected before the array is allocated.
                        if (dataSize < 0 || dataSize > ReceiveMsgBufer.Length)
                        {
                            tBStatus.Text += "\r\nResponse CIP Length Error.";
                            return;
                        }
                        byte[] commandSpecificData = new byte[dataSize];

                        Buffer.BlockCopy(ReceiveMsgBufer, 0, commandSpecificData, 0, commandSpecificData.Length);
                        // Stripping the copied bytes leaves ReceiveMsgBufer at whatever followed
                        // the data.
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer, commandSpecificData.Length);

                        tbxCommonPacket.AppendText("Data: ");
                        // Bytes are written as two hex digits each, space separated, after the
                        // "Data: " label.
                        ShowCommandSpecificData(tbxCommonPacket, commandSpecificData);
                    }
                    else
                    {
                        // On an error reply tbxCIPResponse is cleared, so it shows this error
                        // header only.
                        tbxCIPResponse.Text = "";
                        tbxCIPResponse.AppendText("CIP Response Error!! \r\n");
                        ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);
                        tbxCommonPacket.AppendText("Response Data: ");
                        // Printing stops at SizeofAdditionalStatus or at the end of the buffer,
                        // whichever comes first, so a short reply cannot index past its end.
                        for (int i = 0; i < CIPResponse.SizeofAdditionalStatus && i < ReceiveMsgBufer.Length; i++)
                        {
                            tbxCommonPacket.AppendText(ReceiveMsgBufer[i].ToString("X2") + " ");
                        }
                        tbxCommonPacket.AppendText("\r\n");
                    }
                    break;
                // Each I/O tick first increments eipSequenceNumber, the uint sent in the address
                // item. It then shows eipSequenceCount, which this branch appends to the frame but
                // never changes.
                case ConnectedState.IOMessage:

                    // Sequence Number plus 1
                    //      Notice: Sequence Number is uint
                    eipSequenceNumber++;
                    //----------------------------
                    tbxOutputCount.Text = eipSequenceCount.ToString("D");

                    // The value is appended after the sequence count and before the output data,
                    // as the existing note says.
                    eipRunIdleHandler = 0x01; // to conform the status of the module
                    // Note the 0x01 value insert between the sequence number and connection data
                    SendMsgBufer = Combine(eipO2TNetworkConnectionID, eipSequenceNumber);
                    addressCP.TypeID = 0x8002;
                    // The length is taken before the address header is prepended, so it counts
                    // only the ID and sequence number.
                    addressCP.Length = (ushort)SendMsgBufer.Length;

                    SendMsgBufer = Combine(addressCP, SendMsgBufer);

                    dataCP.TypeID = 0xB1;
                    // The size box is parsed on every tick. With an output size of 8 the data item
                    // length is 8 + 6 = 14, the same size the Forward Open announced for O->T.
                    // buttonClass1_Click disables the box while connected.
                    dataCP.Length = (ushort)(Int32.Parse(tbxOutputSize.Text, System.Globalization.NumberStyles.Number) + 6);

                    // Combine with the buffer first appends, so from here on fields go after the
                    // address item instead of in front of it.
                    SendMsgBufer = Combine(SendMsgBufer, dataCP);

                    // Appended in order after the data item header: sequence count, the run/idle
                    // value, then the output bytes.
                    SendMsgBufer = Combine(SendMsgBufer, eipSequenceCount);
                    SendMsgBufer = Combine(SendMsgBufer, eipRunIdleHandler);
                    // eipConnectionData is allocated by buttonClass1_Click with outputSize bytes,
                    // all zero unless changed elsewhere.
                    SendMsgBufer = Combine(SendMsgBufer, eipConnectionData);
                    itemC = 0x02;
                    // The item count is the only field prepended in front of the address item.
                    SendMsgBufer = Combine(itemC, SendMsgBufer);
                    // The frame goes over UDP to the module's port 2222 endpoint set up in
                    // buttonClass1_Click, with no reply expected on this path.
                    eipSocketUdp.SendTo(SendMsgBufer, SendMsgBufer.Length,
                        SocketFlags.None, eipIPEndPointUdp);
                    break;
                // Unconnected, or any other state, sends nothing on a tick.
                default:
                    break;
            }
        }
        /// <summary>
        /// Writes one line per field of a parsed I/O frame. "X2" gives at least two hex digits, so
        /// a 4-byte connection ID still prints in full.
        /// </summary>
        private void ShowCommonPacketMessage(TextBox textBox, ushort itemCount, CommonPacketFormat addressCP, uint connectID,
            uint seqNumber, CommonPacketFormat dataCP, ushort seqCount)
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
        /// Runs on every timerReceive tick. Each tick reads at most one datagram.
        /// </summary>
        private void timerReceive_Tick(object sender, System.EventArgs e)
        {
            ReceiveIOMessage();
        }
        // Receive the packet on the I/O path
        private void ReceiveIOMessage()
        {
            // Reads one I/O frame from the UDP socket, parses it into fields and fills the input
            // table. A receive or parse failure counts toward the disconnect limit in the catch
            // block.
            ushort itemC = 0;
            int size;
            uint conn = 0;
            CommonPacketFormat addressCP = new CommonPacketFormat(), dataCP = new CommonPacketFormat();
            ushort seqC = 0;
            // Set the buffer length = 65535
            ReceiveMsgBufer = new byte[65535];
            // ep starts as the module endpoint. ReceiveFrom replaces it with the actual sender,
            // which this method never reads.
            EndPoint ep = eipIPEndPointUdp;
            try
            {
                // The call blocks until a datagram arrives or ReceiveTimeout, set to the RPI in
                // milliseconds, elapses. A timeout throws into the catch below.
                eipSocketUdp.ReceiveFrom(ReceiveMsgBufer, ref ep);
                // Conver the Buffer to Item Count
                itemC = (ushort)BytesToStruct(ReceiveMsgBufer, itemC.GetType());
                // The frame is read in the same order that timerSystem_Tick writes outputs: item
                // count, address item, connection ID, sequence number, data item, sequence count.
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemC));
                // Convert the Buffer to Address Type ID and Length
                addressCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, addressCP.GetType());
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCP));
                // Convert the Buffer to Connection ID
                conn = (uint)BytesToStruct(ReceiveMsgBufer, conn.GetType());
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(conn));
                // Convert the Buffer to Sequence Number
                eipSequenceNumber = (uint)BytesToStruct(ReceiveMsgBufer, eipSequenceNumber.GetType());
                // The received sequence number is stored in the same eipSequenceNumber field that
                // timerSystem_Tick increments before each output frame.
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(eipSequenceNumber));
                // Convert the Buffer to Data Type ID and Length
                dataCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, dataCP.GetType());
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCP));
                // Convert the Buffer to Sequence Count
                seqC = (ushort)BytesToStruct(ReceiveMsgBufer, seqC.GetType());
                ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(seqC));

                // tbxInputCount shows the module's sequence count from this frame.
                tbxInputCount.Text = seqC.ToString("D");
                tbxCommonPacket.Text = "";
                ShowCommonPacketMessage(tbxCommonPacket, itemC, addressCP, conn, eipSequenceNumber,
                    dataCP, seqC);

                // The data item length includes the 2-byte sequence count. For example, 10 gives 8
                // input bytes. A length of 0 or 1 gives no bytes to show.
                size = dataCP.Length - Marshal.SizeOf(seqC);
                // ReceiveMsgBufer now starts at the input data. The rest of the 65535-byte buffer
                // past the datagram stays zero.
                ShowInputData(size, ReceiveMsgBufer);

                // A good frame clears the miss count.
                eipTimeout = 0;
            }
            catch (Exception)
            {
                // Any exception counts as a miss, parse errors included. The check is "> 2", so
                // the third miss in a row tears down.
                eipTimeout++;
                if (eipTimeout > 2)
                {
                    // Teardown closes both sockets, stops all three timers and re-enables the
                    // Class 1 fields, restoring the state that buttonClass1_Click changed.
                    this.eipSocketUdp.Close();
                    this.eipSocketTcp.Close();
                    this.buttonDisConnectForClass1.Enabled = false;
                    this.buttonClass1.Enabled = true;
                    this.eipConnectedState = ConnectedState.Unconnected;
                    this.timerSystem.Enabled = false;
                    this.timerReceive.Enabled = false;
                    this.timerNOP.Enabled = false;
                    this.tbxConnectClass.Enabled = true;
                    this.tbxConnectInstance.Enabled = true;
                    this.tbxOutputPoint.Enabled = true;
                    this.tbxInputPoint.Enabled = true;
                    this.tbxOutputSize.Enabled = true;
                    this.tbxInputSize.Enabled = true;
                    tBStatus.Text += "\r\nFail to connect with the module.";
                }
            }
        }
        /// <summary>
        /// Writes each byte as two hex digits and a space, with no line break. An empty array
        /// writes nothing.
        /// </summary>
        private void ShowCommandSpecificData(TextBox textBox, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                textBox.AppendText(data[i].ToString("X2") + " ");
            }
        }

        /// <summary>
        /// Shows the three fixed fields of a CIP reply header. The additional status size is
        /// labelled in words.
        /// </summary>
        private void ShowCIPResponseMessage(TextBox textBox, CIPResposeFormat CIPResponse)
        {
            textBox.AppendText("Reply Service: 0x" + CIPResponse.RService.ToString("X2") + "\r\n");
            textBox.AppendText("General Status: 0x" + CIPResponse.GeneralStatus.ToString("X2") + "\r\n");
            textBox.AppendText("Additional Status Size: " + CIPResponse.SizeofAdditionalStatus.ToString("D") + "(word)\r\n");
        }

        /// <summary>
        /// Lists the Forward Open reply fields, with IDs and serial numbers in fixed-width hex and
        /// the API values labelled in microseconds. The application reply bytes follow on one line.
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
        /// Shows the Forward Close reply fields: connection serial number, vendor ID and originator
        /// serial number, which the Forward Close request copies from the Forward Open, then the
        /// application reply.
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
        /// The forward argument fills in the heading, "Open" or "Close", so one method serves both
        /// failures.
        /// </summary>
        private void ShowUnsuccessfulForwardResponseMessage(TextBox textBox, UnsuccessfulForwardResponseCommandSpecificData response, String forward)
        {
            textBox.AppendText("Forward " + forward + " Failed\r\n");
            textBox.AppendText("Connection Serial Number: 0x" + response.ConnectionSerialNumber.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Vendor ID: 0x" + response.OVendorID.ToString("X4") + "\r\n");
            textBox.AppendText("Originator Serial Number: 0x" + response.OSerialNumber.ToString("X8") + "\r\n");
            // The remaining path size is labelled in words.
            textBox.AppendText("Remaining Path Size: " + response.RemainingPathSize.ToString("D") + "(word)\r\n");
        }

        /// <summary>
        /// Writes each input byte as two hex digits into the input table, 15 bytes a row.
        /// </summary>
        private void ShowInputData(Int32 size, Byte[] data)
        {
            // Byte i goes to row i / 15, column i % 15. Byte 17, for example, lands in row 1,
            // column 2.
            for (Int32 i = 0; i < size; i++)
            {
                inDataTable.Rows[i / 15][i % 15] = data[i].ToString("X2");
            }
        }
        #endregion

        #region button

        /// <summary>
        /// Opens a Class 3 explicit connection. It connects and registers a session, saves the
        /// cyclic request in ExplictMessageBuffer, then sends a Forward Open. On success
        /// timerSystem_Tick starts sending the saved request every 100 ms.
        /// </summary>
        private void buttonClass3_Click(object sender, System.EventArgs e)
        {
            this.tbxCIPResponse.Text = "";
            this.tbxCommonPacket.Text = "";
            ushort itemC;
            CommonPacketFormat addressCP = new CommonPacketFormat(), dataCP = new CommonPacketFormat();
            CIPRequestFormat CIPRequest = new CIPRequestFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            PathData key = new PathData(), aClass = new PathData(), instance = new PathData();
            EncapsulationHeader encapsulationHeaderResponse = new EncapsulationHeader();
            CommandSpecificData commandSpecificDataResponse = new CommandSpecificData();
            ForwardOpenRequestCommandSpecificData forwardOpenRequestCommandSpecificDataResquest = new ForwardOpenRequestCommandSpecificData();
            ForwardOpenResponseCommandSpecificData forwardOpenResponseCommandSpecificDataResponse = new ForwardOpenResponseCommandSpecificData();
            UnsuccessfulForwardResponseCommandSpecificData unsuccessfulForwardResponseCommandSpecificDataResponse = new UnsuccessfulForwardResponseCommandSpecificData();
            // Set IP address and port number, i.e 44818, i.e TCP
            eipIPEndPointTcp = new IPEndPoint(IPAddress.Parse(_ipAddress), 44818);

            // The TCP endpoint is the module address on port 44818. ConnectToserver is passed 100,
            // and any exception it throws is shown and ends the click with no session.
            try
            {
                //Connect to the TCP Server
                eipSocketTcp = ConnectToserver(eipIPEndPointTcp, 100);
            }
            catch (Exception ex)
            {
                // The exception text is shown as is, with an empty caption.
                MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            // Register the Session, i.e the request which include command word, session number
            SendEncapsulation(EncapsulationCommands.RegisterSession);
            // A failed registration closes the new TCP socket, so a later click starts from a
            // fresh connection.
            if (eipEx == 1)
            {
                eipEx = 0;
                MessageBox.Show("Register Session Error", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                eipSocketTcp.Close();
                return;
            }
            // The following code constructs the path of the cyclic explicit message:
            // Get_Attribute_Single of the input data (attribute 3) of the assembly that the
            // Class 1 boxes name.
            CIPRequest.Service = 0x0E;
            // PathSize counts 16-bit words. Each of the three segments added below is one word, so
            // it ends at 3.
            CIPRequest.PathSize = 0;
            //Add class segment into the packet
            CIPRequest.PathSize++;
            // The first segment, type 0x20, carries the class from tbxConnectClass. Byte.Parse
            // accepts only 0 to 255.
            key.Segment = 0x20; // indicater of 8 bit class ID
            key.Value = Byte.Parse(tbxConnectClass.Text);
            // The second segment, type 0x24, carries the instance, taken here from tbxInputPoint.
            aClass.Segment = 0x24;
            aClass.Value = Byte.Parse(tbxInputPoint.Text);
            // StructToBytes starts a fresh buffer, discarding anything left in SendMsgBufer from
            // an earlier exchange.
            SendMsgBufer = StructToBytes(key); // Convert the struct to byte[] format, with unit of bytes
            //----------------------------------------------
            // Then insert the aClass
            CIPRequest.PathSize++;//add one word
            SendMsgBufer = Combine(SendMsgBufer, aClass);
            //----------------------------------------------
            //Add instance into the packet
            CIPRequest.PathSize++;//add one word
            // The third segment, type 0x30, selects attribute 3.
            instance.Segment = 0x30;
            instance.Value = 0x03;
            SendMsgBufer = Combine(SendMsgBufer, instance);
            //----------------------------------------------
            // Insert the CIP Request Path Size
            SendMsgBufer = Combine(CIPRequest, SendMsgBufer);

            // Save the path to the buffer ExplictMessageBuffer for transferring packets cyclicly
            ExplictMessageBuffer = new byte[SendMsgBufer.Length];
            // timerSystem_Tick copies this buffer on every tick, so it must stay the bare service
            // and path with no sequence count or headers.
            Buffer.BlockCopy(SendMsgBufer, 0, ExplictMessageBuffer, 0, SendMsgBufer.Length);
            //--------------------------------------------------------------------

            // Second, build the connection path to the Message Router
            instance.Segment = 0x24;
            instance.Value = 0x01; // Message Router Instance
            aClass.Segment = 0x20;
            aClass.Value = 0x02; // Message Router Class

            // Class comes before instance, so aClass is given first.
            SendMsgBufer = Combine(aClass, instance);
            // Third, Fill the package with service, i.e the information about service

            forwardOpenRequestCommandSpecificDataResquest.ConnectionPathSize = 2;
            // 0xA3 asks for a server-side Class 3 connection with an application trigger.
            forwardOpenRequestCommandSpecificDataResquest.TransportTypeTrigger = 0xA3;//Server, Class 3, Application Trigger
            // Both directions get the same connection parameter word.
            forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionParameters = 0x43F4;
            forwardOpenRequestCommandSpecificDataResquest.O2TNetworkConnectionParameters = 0x43F4;
            forwardOpenRequestCommandSpecificDataResquest.Reserved1 = 0x00;
            forwardOpenRequestCommandSpecificDataResquest.Reserved2 = 0x00;
            forwardOpenRequestCommandSpecificDataResquest.Reserved3 = 0x00;
            // The connection timeout multiplier and the vendor ID and originator serial number
            // here must match those sent by Forward Close, which repeats them.
            forwardOpenRequestCommandSpecificDataResquest.ConnectionTimeoutMultiplier = 0x02;
            forwardOpenRequestCommandSpecificDataResquest.OSerialNumber = 0x00000001;
            forwardOpenRequestCommandSpecificDataResquest.OVendorID = 0xBB;
            Random random = new Random();
            // Random.Next returns a non-negative int. The cast keeps its low 16 bits as the
            // connection serial number, saved for Forward Close.
            forwardOpenRequestCommandSpecificDataResquest.ConnectionSerialNumber = (ushort)random.Next();
            eipConnectionSerialNumber = forwardOpenRequestCommandSpecificDataResquest.ConnectionSerialNumber;
            // Random.Next is below int.MaxValue, so the T->O ID and the O->T ID one above it both
            // fit in a uint without wrapping.
            forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionID = (uint)random.Next();
            eipT2ONetworkConnectionID = forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionID;
            forwardOpenRequestCommandSpecificDataResquest.O2TNetworkConnectionID =
                forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionID + 1;
            // The timeout tick and time tick values match the Forward Close and Class 1 requests.
            forwardOpenRequestCommandSpecificDataResquest.Time_out_tick = 0xF0;
            forwardOpenRequestCommandSpecificDataResquest.Time_tick = 10;
            //Combine forwardOpenRequestCommandSpecificDataResquest together
            SendMsgBufer = Combine(forwardOpenRequestCommandSpecificDataResquest, SendMsgBufer);
            //Combine instance
            instance.Segment = 0x24; //
            instance.Value = 0x01; // Instance 1
            // The request path built on the next lines names the Connection Manager, class 6
            // instance 1. It goes in front of the Forward Open data.
            SendMsgBufer = Combine(instance, SendMsgBufer);
            //Combine aClass
            aClass.Segment = 0x20; //
            aClass.Value = 0x06; // Connection Manager Class
            SendMsgBufer = Combine(aClass, SendMsgBufer);
            //Add 2 to tell that there are two words for the connected packet
            CIPRequest.Service = 0x54; //tell class which service should be done for this request, i.e 54 is open, 4e is close
            // CIPRequest still holds PathSize 3 from the explicit request, so it is reset to the
            // two words of the class and instance segments just prepended.
            CIPRequest.PathSize = 2;
            //----------------
            SendMsgBufer = Combine(CIPRequest, SendMsgBufer);


            //Data Type ID:UnconnectedData
            dataCP.TypeID = 0xB2;
            // The unconnected data item length is measured from the whole CIP request built so
            // far.
            dataCP.Length = (ushort)SendMsgBufer.Length;
            SendMsgBufer = Combine(dataCP, SendMsgBufer);
            //Address Type ID:NullAddress
            addressCP.TypeID = 0x00;
            addressCP.Length = 0;
            // The null address item has zero length, so nothing follows its header before the data
            // item.
            SendMsgBufer = Combine(addressCP, SendMsgBufer);
            // Endcapsulation
            itemC = 0x02;// Count the number of the enmessages in the CIP
            // Item count 2: the null address item and the unconnected data item.
            SendMsgBufer = Combine(itemC, SendMsgBufer);
            // Send it as Cip packet, i.e send SendMsgBufer the socket input it
            SendEncapsulation(EncapsulationCommands.SendRRData);
            // An eipEx of 1 here also closes the TCP socket, leaving nothing connected.
            if (eipEx == 1)
            {
                eipEx = 0;
                MessageBox.Show("SendRRData Error", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                eipSocketTcp.Close();
                return;
            }

            // Above it implemented the request part

            // Code above is for the request on explicit msg with response packet
            // Udner is to deal with the response of explicit msg
            // Convert ReceiveMsgBufer to encapsulationHeaderResponse and check Check Response Encapsulation Header
            encapsulationHeaderResponse = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer, encapsulationHeaderResponse.GetType());
            // The reply's encapsulation header and command-specific block are stripped before
            // their fields are checked.
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeaderResponse));

            commandSpecificDataResponse = (CommandSpecificData)BytesToStruct(ReceiveMsgBufer, commandSpecificDataResponse.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificDataResponse));
            //judge whether the respond packet is error
            if (encapsulationHeaderResponse.Command != (UInt16)EncapsulationCommands.SendRRData ||
                encapsulationHeaderResponse.SessionHandle != eipSessionHandle ||
                encapsulationHeaderResponse.Status != 0 ||
                encapsulationHeaderResponse.SenderContext != SenderContext ||
                encapsulationHeaderResponse.Options != 0 ||
                commandSpecificDataResponse.InterfaceHandle != 0)
            {
                MessageBox.Show("Response Encapsulation Header Error", "", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                eipSocketTcp.Close();
                return;
            }
            // Convert ReceiveMsgBufer to itemC, addressCP, dataCP and check
            itemC = (ushort)BytesToStruct(ReceiveMsgBufer, itemC.GetType());
            // The unconnected reply has no connection ID between the address and data items,
            // unlike the connected reply in timerSystem_Tick.
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemC));

            addressCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, addressCP.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCP));

            dataCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, dataCP.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCP));
            // Convert ReceiveMsgBufer to CIPResponse and check whether routing is OK
            CIPResponse = (CIPResposeFormat)BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
            //judge whether the response packet is ok
            if (CIPResponse.GeneralStatus == 0)
            {
                forwardOpenResponseCommandSpecificDataResponse =
                    (ForwardOpenResponseCommandSpecificData)
                        BytesToStruct(ReceiveMsgBufer, forwardOpenResponseCommandSpecificDataResponse.GetType());
                ReceiveMsgBufer = Separate(ReceiveMsgBufer,
                    Marshal.SizeOf(forwardOpenResponseCommandSpecificDataResponse));

                // timerSystem_Tick addresses each cyclic request with the O->T ID taken from this
                // reply.
                eipO2TNetworkConnectionID = forwardOpenResponseCommandSpecificDataResponse.O2TNetworkConnectionID;

                // ApplicationReplySize counts words, so 3 words give 6 bytes.
                int as_size = forwardOpenResponseCommandSpecificDataResponse.ApplicationReplySize*2;
                // A reply too short for its application data closes the session and does not enter
                // the connected state.
                if (as_size > ReceiveMsgBufer.Length)
                {
                    MessageBox.Show("Response CIP Length Error", "", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    eipSocketTcp.Close();
                    return;
                }
                byte[] as_bytes = new byte[as_size];
                // A zero size leaves as_bytes empty and skips the copy, so the display shows no
                // bytes.
                if (as_size > 0)
                {
                    //Copy extend application reply to as_bytes array
                    Buffer.BlockCopy(ReceiveMsgBufer, 0, as_bytes, 0, as_size);
                    // Delete has been copied data from series pf response packet stream "ReceiveMsgBufer"
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, as_size);
                }

                tbxCIPResponse.Text = "";
                ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);
                ShowSuccessfulForwardOpenResponseMessage(tbxCIPResponse,
                    forwardOpenResponseCommandSpecificDataResponse, as_bytes);

                // Disabling the Class 1 group keeps a second connection from being opened over
                // this one.
                gpClass1.Enabled = false;
                // From here on timerSystem_Tick takes the explicit branch.
                eipConnectedState = ConnectedState.ExplictMessage;//change the connence mode/state

                // The interval is set before the timer is enabled, so the first tick comes 100 ms
                // after the click.
                timerSystem.Interval = 100;
                timerSystem.Enabled = true;
                // Starting at 0 makes the first tick send a count of 1, so tbxCIPResponse gets the
                // first replies' CIP header.
                eipSequenceCount = 0;
                eipTimeout = 0;

            }
            else
            {
                //if something is error,show the returned error message
                unsuccessfulForwardResponseCommandSpecificDataResponse =
                    (UnsuccessfulForwardResponseCommandSpecificData)
                        BytesToStruct(ReceiveMsgBufer,
                            unsuccessfulForwardResponseCommandSpecificDataResponse.GetType());
                // The failure block is shown under the CIP header that the success branch would
                // have cleared, and then the socket is closed.
                ReceiveMsgBufer = Separate(ReceiveMsgBufer,
                    Marshal.SizeOf(unsuccessfulForwardResponseCommandSpecificDataResponse));
                ShowUnsuccessfulForwardResponseMessage(tbxCIPResponse,
                    unsuccessfulForwardResponseCommandSpecificDataResponse, "Open");
                eipSocketTcp.Close();
            }
        }

        /// <summary>
        /// Sends a Forward Close for a Class 3 connection, then clears the connected state and
        /// unregisters the session. k stays true only if the close got a good reply, or if no close
        /// was sent.
        /// </summary>
        private void buttonDisConnectForClass3_Click(object sender, System.EventArgs e)
        {
            // k decides whether UnRegisterSession and the socket close run after the switch.
            bool k = true;
            ushort itemC;
            CommonPacketFormat addressCP = new CommonPacketFormat(), dataCP = new CommonPacketFormat();
            CIPRequestFormat CIPRequest = new CIPRequestFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            PathData aClass = new PathData(), instance = new PathData();
            EncapsulationHeader encapsulationHeaderResponse = new EncapsulationHeader();
            CommandSpecificData commandSpecificDataResponse = new CommandSpecificData();
            ForwardCloseRequestCommandSpecificData forwardCloseRequestCommandSpecificDataResquest =
                new ForwardCloseRequestCommandSpecificData();
            ForwardCloseResponseCommandSpecificData forwardCloseResponseCommandSpecificDataResponse =
                new ForwardCloseResponseCommandSpecificData();
            UnsuccessfulForwardResponseCommandSpecificData unsuccessfulForwardResponseCommandSpecificDataResponse =
                new UnsuccessfulForwardResponseCommandSpecificData();
            // Only ExplictMessage sends a Forward Close. Unconnected and IOMessage go straight to
            // the state reset and the unregister step below.
            switch (eipConnectedState)
            {
                case ConnectedState.Unconnected:
                    break;
                case ConnectedState.ExplictMessage:
                    //--------------------------connection path to the Message Router

                    instance.Segment = 0x24;
                    instance.Value = 0x01; //Message Router Instance
                    aClass.Segment = 0x20;
                    aClass.Value = 0x02; //Message Router Class

                    // The connection path is the Message Router, the same as in the Forward Open.
                    // ConnectionPathSize 2 below counts its two segments.
                    SendMsgBufer = Combine(aClass, instance);

                    //-----------------------------------implement service
                    forwardCloseRequestCommandSpecificDataResquest.Reserved = 0x00;
                    // The serial number, vendor ID and originator serial number repeat the values
                    // from buttonClass3_Click's Forward Open.
                    forwardCloseRequestCommandSpecificDataResquest.ConnectionPathSize = 0x02;
                    forwardCloseRequestCommandSpecificDataResquest.OSerialNumber = 0x00000001;
                    forwardCloseRequestCommandSpecificDataResquest.OVendorID = 0xBB;
                    forwardCloseRequestCommandSpecificDataResquest.ConnectionSerialNumber =
                        eipConnectionSerialNumber;
                    forwardCloseRequestCommandSpecificDataResquest.Time_out_tick = 0xF0;
                    forwardCloseRequestCommandSpecificDataResquest.Time_tick = 10;

                    SendMsgBufer = Combine(forwardCloseRequestCommandSpecificDataResquest, SendMsgBufer);
                    //------------------------------------------------
                    aClass.Segment = 0x20;
                    // The request goes to the Connection Manager, class 6 instance 1. Prepending
                    // instance before class leaves the class segment first.
                    aClass.Value = 0x06;
                    instance.Segment = 0x24;
                    instance.Value = 0x01;
                    SendMsgBufer = Combine(instance, SendMsgBufer);
                    SendMsgBufer = Combine(aClass, SendMsgBufer);

                    CIPRequest.Service = 0x4E; // 4E for close, and 54 for open
                    CIPRequest.PathSize = 2;
                    SendMsgBufer = Combine(CIPRequest, SendMsgBufer);
                    //---------------------------------------------------------
                    //Data Type ID:UnconnectedData
                    dataCP.TypeID = 0xB2;
                    // The data item length is measured from the full close request.
                    dataCP.Length = (ushort)SendMsgBufer.Length;
                    SendMsgBufer = Combine(dataCP, SendMsgBufer);
                    //Address Type ID:NullAddress
                    addressCP.TypeID = 0x00;
                    addressCP.Length = 0;
                    SendMsgBufer = Combine(addressCP, SendMsgBufer);
                    itemC = 0x02;
                    // Same layout as the Forward Open: item count, null address, unconnected data.
                    SendMsgBufer = Combine(itemC, SendMsgBufer);

                    SendEncapsulation(EncapsulationCommands.SendRRData);
                    if (eipEx == 1)
                    {
                        // This return comes before the state reset below, so eipConnectedState
                        // stays ExplictMessage, timerSystem keeps running and the socket stays
                        // open.
                        k = false;
                        MessageBox.Show("SendRRData Error", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        eipEx = 0;
                        return;
                    }
                    //------------------------------------------
                    encapsulationHeaderResponse = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer,
                        encapsulationHeaderResponse.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeaderResponse));

                    commandSpecificDataResponse = (CommandSpecificData)BytesToStruct(ReceiveMsgBufer,
                        commandSpecificDataResponse.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificDataResponse));

                    if (encapsulationHeaderResponse.Command != (UInt16)EncapsulationCommands.SendRRData ||
                        encapsulationHeaderResponse.SessionHandle != eipSessionHandle ||
                        encapsulationHeaderResponse.Status != 0 ||
                        encapsulationHeaderResponse.SenderContext != SenderContext ||
                        encapsulationHeaderResponse.Options != 0 ||
                        commandSpecificDataResponse.InterfaceHandle != 0)
                    {
                        // This return also skips the state reset and the unregister step.
                        k = false;
                        MessageBox.Show("Response Encapsulation Header Error", "", MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                        return;
                    }
                    itemC = (ushort)BytesToStruct(ReceiveMsgBufer, itemC.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemC));

                    addressCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, addressCP.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCP));

                    dataCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, dataCP.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCP));

                    // The CIP header is shown whether the close succeeded or failed.
                    CIPResponse = (CIPResposeFormat)BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType());
                    ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
                    tbxCIPResponse.Text = "";
                    ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);

                    //-------------------------------------
                    if (CIPResponse.GeneralStatus == 0)
                    {
                        forwardCloseResponseCommandSpecificDataResponse =
                            (ForwardCloseResponseCommandSpecificData)
                                BytesToStruct(ReceiveMsgBufer,
                                    forwardCloseResponseCommandSpecificDataResponse.GetType());
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer,
                            Marshal.SizeOf(forwardCloseResponseCommandSpecificDataResponse));


                        // The word count is doubled to bytes. A size past the end of the buffer
                        // returns with the connection state unchanged.
                        int as_size = forwardCloseResponseCommandSpecificDataResponse.ApplicationReplySize*2;
                        if (as_size > ReceiveMsgBufer.Length)
                        {
                            k = false;
                            MessageBox.Show("Response CIP Length Error", "", MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);
                            return;
                        }
                        byte[] as_bytes = new byte[as_size];
                        if (as_size > 0)
                        {
                            Buffer.BlockCopy(ReceiveMsgBufer, 0, as_bytes, 0, as_size);
                            ReceiveMsgBufer = Separate(ReceiveMsgBufer, as_size);
                        }

                        // Success leaves k true, so the session is unregistered and the socket
                        // closed below.
                        ShowSuccessfulForwardCloseResponseMessage(tbxCIPResponse,
                            forwardCloseResponseCommandSpecificDataResponse, as_bytes);
                    }
                    else
                    {
                        unsuccessfulForwardResponseCommandSpecificDataResponse =
                            (UnsuccessfulForwardResponseCommandSpecificData)
                                BytesToStruct(ReceiveMsgBufer,
                                    unsuccessfulForwardResponseCommandSpecificDataResponse.GetType());
                        ReceiveMsgBufer = Separate(ReceiveMsgBufer,
                            Marshal.SizeOf(unsuccessfulForwardResponseCommandSpecificDataResponse));
                        ShowUnsuccessfulForwardResponseMessage(tbxCIPResponse,
                            unsuccessfulForwardResponseCommandSpecificDataResponse, "Close");
                        // There is no return here, so the state is reset below while k false skips
                        // UnRegisterSession and the socket close.
                        k = false;
                    }
                    break;
            }
            // Reached by every path except the early returns. It stops the cyclic timer and
            // re-enables the connection fields and the Class 1 group.
            this.eipConnectedState = ConnectedState.Unconnected;
            this.timerSystem.Enabled = false;
            this.tbxConnectClass.Enabled = true;
            this.tbxConnectInstance.Enabled = true;
            this.gpClass1.Enabled = true;

            if (k)
            {
                // Shutdown, disconnect and close can throw on a socket that is already closed.
                // Those errors are ignored, so the click always finishes, and finally closes the
                // socket all the same.
                SendEncapsulation(EncapsulationCommands.UnRegisterSession);
                try
                {
                    this.eipSocketTcp.Shutdown(SocketShutdown.Both);
                    this.eipSocketTcp.Disconnect(false);
                    this.eipSocketTcp.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Close is called again whether or not the shutdown steps threw.
                    this.eipSocketTcp.Close();
                }
            }
        }

        /// <summary>
        /// Opens the cyclic I/O connection from the gpClass1 boxes: TCP connect, RegisterSession,
        /// then a Class 1 Forward Open. On success timerSystem sends the outputs each RPI over UDP
        /// and timerReceive reads the inputs.
        /// </summary>
        private void buttonClass1_Click(object sender, System.EventArgs e)
        {
            this.tbxCIPResponse.Text = "";
            this.tbxCommonPacket.Text = "";
            ushort itemC;
            CommonPacketFormat addressCP = new CommonPacketFormat(), dataCP = new CommonPacketFormat();
            CIPRequestFormat CIPRequest = new CIPRequestFormat();
            CIPResposeFormat CIPResponse = new CIPResposeFormat();
            PathData aClass = new PathData(), instance = new PathData();
            EncapsulationHeader encapsulationHeaderResponse = new EncapsulationHeader();
            CommandSpecificData commandSpecificDataResponse = new CommandSpecificData();
            ForwardOpenRequestCommandSpecificData forwardOpenRequestCommandSpecificDataResquest = new ForwardOpenRequestCommandSpecificData();
            ForwardOpenResponseCommandSpecificData forwardOpenResponseCommandSpecificDataResponse = new ForwardOpenResponseCommandSpecificData();
            UnsuccessfulForwardResponseCommandSpecificData unsuccessfulForwardResponseCommandSpecificDataResponse = new UnsuccessfulForwardResponseCommandSpecificData();
            // The sizes and RPI are parsed before any socket is opened, so bad text throws before
            // a connection exists.
            int outputSize = int.Parse(tbxOutputSize.Text);
            int inputSize = int.Parse(tbxInputSize.Text);
            uint rpi = uint.Parse(tbxRPIc1.Text);

            // The connect, RegisterSession and Forward Open steps match buttonClass3_Click except
            // for the connection path and parameters.
            eipIPEndPointTcp = new IPEndPoint(IPAddress.Parse(_ipAddress), 44818);
            try
            {
                eipSocketTcp = ConnectToserver(eipIPEndPointTcp, 100);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            SendEncapsulation(EncapsulationCommands.RegisterSession);
            if (eipEx == 1)
            {
                eipEx = 0;
                MessageBox.Show("Register Session Error", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                eipSocketTcp.Close();
                return;
            }

            // Connection path, 4 words: class, instance, output point, input point.
            SendMsgBufer = new byte[] { 0x20, byte.Parse(tbxConnectClass.Text), 0x24, byte.Parse(tbxConnectInstance.Text),
                0x2C, byte.Parse(tbxOutputPoint.Text), 0x2C, byte.Parse(tbxInputPoint.Text) };

            // Four words: the class and instance segments plus two 0x2C connection point segments,
            // eight bytes in all.
            forwardOpenRequestCommandSpecificDataResquest.ConnectionPathSize = 4;
            forwardOpenRequestCommandSpecificDataResquest.TransportTypeTrigger = 0x01;//Client, Class 1, Cyclic Trigger
            // Point to point, fixed size; the O->T size adds the 2-byte sequence count and the
            // 4-byte run/idle header, the T->O size the sequence count alone.
            forwardOpenRequestCommandSpecificDataResquest.O2TNetworkConnectionParameters = (ushort)(0x4000 | (outputSize + 6));
            // With output size 8 and input size 8, O->T becomes 0x4000 | 14 = 0x400E and T->O
            // becomes 0x4000 | 10 = 0x400A. The O->T size matches the data item length that
            // timerSystem_Tick sends.
            forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionParameters = (ushort)(0x4000 | (inputSize + 2));
            // The RPI box is in milliseconds, the request in microseconds.
            forwardOpenRequestCommandSpecificDataResquest.O2TRPI = rpi * 1000;
            // An RPI of 10 ms gives 10000 us in both directions.
            forwardOpenRequestCommandSpecificDataResquest.T2ORPI = rpi * 1000;
            forwardOpenRequestCommandSpecificDataResquest.ConnectionTimeoutMultiplier = 0x02;
            forwardOpenRequestCommandSpecificDataResquest.OSerialNumber = 0x00000001;
            forwardOpenRequestCommandSpecificDataResquest.OVendorID = 0xBB;
            Random random = new Random();
            // As in the Class 3 open, the serial number is saved, and the O->T ID is the random
            // T->O ID plus one.
            forwardOpenRequestCommandSpecificDataResquest.ConnectionSerialNumber = (ushort)random.Next();
            eipConnectionSerialNumber = forwardOpenRequestCommandSpecificDataResquest.ConnectionSerialNumber;
            forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionID = (uint)random.Next();
            eipT2ONetworkConnectionID = forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionID;
            forwardOpenRequestCommandSpecificDataResquest.O2TNetworkConnectionID =
                forwardOpenRequestCommandSpecificDataResquest.T2ONetworkConnectionID + 1;
            forwardOpenRequestCommandSpecificDataResquest.Time_out_tick = 0xF0;
            forwardOpenRequestCommandSpecificDataResquest.Time_tick = 10;
            // Prepending the Forward Open data, then instance 1, then class 6 puts the Connection
            // Manager path in front.
            SendMsgBufer = Combine(forwardOpenRequestCommandSpecificDataResquest, SendMsgBufer);
            instance.Segment = 0x24;
            instance.Value = 0x01; // Instance 1
            SendMsgBufer = Combine(instance, SendMsgBufer);
            aClass.Segment = 0x20;
            aClass.Value = 0x06; // Connection Manager Class
            SendMsgBufer = Combine(aClass, SendMsgBufer);
            CIPRequest.Service = 0x54;
            CIPRequest.PathSize = 2;
            // PathSize 2 counts the Connection Manager class and instance segments, not the 4-word
            // connection path.
            SendMsgBufer = Combine(CIPRequest, SendMsgBufer);
            //Data Type ID:UnconnectedData
            dataCP.TypeID = 0xB2;
            // Wrapped as an unconnected data item with a null address, the same as the Class 3
            // open.
            dataCP.Length = (ushort)SendMsgBufer.Length;
            SendMsgBufer = Combine(dataCP, SendMsgBufer);
            //Address Type ID:NullAddress
            addressCP.TypeID = 0x00;
            addressCP.Length = 0;
            SendMsgBufer = Combine(addressCP, SendMsgBufer);
            itemC = 0x02;
            SendMsgBufer = Combine(itemC, SendMsgBufer);
            SendEncapsulation(EncapsulationCommands.SendRRData);
            // A failed exchange closes the socket before any UDP setup happens.
            if (eipEx == 1)
            {
                eipEx = 0;
                MessageBox.Show("SendRRData Error", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                eipSocketTcp.Close();
                return;
            }

            // The reply is checked in the same way as in buttonClass3_Click.
            encapsulationHeaderResponse = (EncapsulationHeader)BytesToStruct(ReceiveMsgBufer, encapsulationHeaderResponse.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(encapsulationHeaderResponse));
            commandSpecificDataResponse = (CommandSpecificData)BytesToStruct(ReceiveMsgBufer, commandSpecificDataResponse.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(commandSpecificDataResponse));
            if (encapsulationHeaderResponse.Command != (UInt16)EncapsulationCommands.SendRRData ||
                encapsulationHeaderResponse.SessionHandle != eipSessionHandle ||
                encapsulationHeaderResponse.Status != 0 ||
                encapsulationHeaderResponse.SenderContext != SenderContext ||
                encapsulationHeaderResponse.Options != 0 ||
                commandSpecificDataResponse.InterfaceHandle != 0)
            {
                MessageBox.Show("Response Encapsulation Header Error", "", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                eipSocketTcp.Close();
                return;
            }
            itemC = (ushort)BytesToStruct(ReceiveMsgBufer, itemC.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(itemC));
            addressCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, addressCP.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(addressCP));
            dataCP = (CommonPacketFormat)BytesToStruct(ReceiveMsgBufer, dataCP.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(dataCP));
            CIPResponse = (CIPResposeFormat)BytesToStruct(ReceiveMsgBufer, CIPResponse.GetType());
            ReceiveMsgBufer = Separate(ReceiveMsgBufer, Marshal.SizeOf(CIPResponse));
            tbxCIPResponse.Text = "";
            ShowCIPResponseMessage(tbxCIPResponse, CIPResponse);
            // General status 0 means a Forward Open success block follows. Otherwise a failure
            // block follows.
            if (CIPResponse.GeneralStatus == 0)
            {
                forwardOpenResponseCommandSpecificDataResponse =
                    (ForwardOpenResponseCommandSpecificData)
                        BytesToStruct(ReceiveMsgBufer, forwardOpenResponseCommandSpecificDataResponse.GetType());
                ReceiveMsgBufer = Separate(ReceiveMsgBufer,
                    Marshal.SizeOf(forwardOpenResponseCommandSpecificDataResponse));
                // Each output frame is addressed with the O->T ID that the module chose.
                eipO2TNetworkConnectionID = forwardOpenResponseCommandSpecificDataResponse.O2TNetworkConnectionID;
                // The application reply is cut to the bytes received instead of rejected, so a
                // short reply still opens the connection.
                int as_size = Math.Min(forwardOpenResponseCommandSpecificDataResponse.ApplicationReplySize * 2, ReceiveMsgBufer.Length);
                byte[] as_bytes = new byte[as_size];
                Buffer.BlockCopy(ReceiveMsgBufer, 0, as_bytes, 0, as_size);
                ShowSuccessfulForwardOpenResponseMessage(tbxCIPResponse,
                    forwardOpenResponseCommandSpecificDataResponse, as_bytes);

                // The module sends its inputs to port 2222 of the address that this TCP session
                // comes from. A receive waits at most one RPI, so three misses in a row mean three
                // silent RPIs.
                eipSocketUdp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Binding to the TCP session's local address keeps the UDP socket on the same
                // interface the module already talks to.
                eipSocketUdp.Bind(new IPEndPoint(((IPEndPoint)eipSocketTcp.LocalEndPoint).Address, 2222));
                // ReceiveTimeout is in milliseconds, the same unit as the RPI box.
                eipSocketUdp.ReceiveTimeout = (int)rpi;
                // Output frames from timerSystem_Tick go to the module's port 2222.
                eipIPEndPointUdp = new IPEndPoint(IPAddress.Parse(_ipAddress), 2222);
                // The outputs start as outputSize zero bytes, the size the O->T parameters
                // announced.
                eipConnectionData = new byte[outputSize];
                // Switching the state after the UDP setup means the first I/O tick finds the
                // socket and endpoint ready.
                eipConnectedState = ConnectedState.IOMessage;
                // Output sequence numbering restarts from 0, so the first frame carries 1.
                eipSequenceNumber = 0;
                eipTimeout = 0;
                // Both the output timer and each receive wait are paced by the RPI.
                this.timerSystem.Interval = (int)rpi;
                this.timerSystem.Enabled = true;
                // timerReceive drives ReceiveIOMessage. timerNOP is started with the other two,
                // and the failure teardown in ReceiveIOMessage stops all three.
                this.timerReceive.Enabled = true;
                this.timerNOP.Enabled = true;
                // The connection fields stay locked until a teardown re-enables them.
                // timerSystem_Tick depends on this because it parses tbxOutputSize on every tick.
                this.buttonClass1.Enabled = false;
                this.tbxConnectClass.Enabled = false;
                this.tbxConnectInstance.Enabled = false;
                this.tbxOutputPoint.Enabled = false;
                this.tbxInputPoint.Enabled = false;
                this.tbxOutputSize.Enabled = false;
                this.tbxInputSize.Enabled = false;
                this.buttonDisConnectForClass1.Enabled = true;
            }
            else
            {
                // The failure block is parsed and shown, then the socket is closed. Nothing is
                // stripped since ReceiveMsgBufer is not read again.
                unsuccessfulForwardResponseCommandSpecificDataResponse =
                    (UnsuccessfulForwardResponseCommandSpecificData)
                        BytesToStruct(ReceiveMsgBufer,
                            unsuccessfulForwardResponseCommandSpecificDataResponse.GetType());
                ShowUnsuccessfulForwardResponseMessage(tbxCIPResponse,
                    unsuccessfulForwardResponseCommandSpecificDataResponse, "Open");
                eipSocketTcp.Close();
            }
        }

        #endregion
    }
}
