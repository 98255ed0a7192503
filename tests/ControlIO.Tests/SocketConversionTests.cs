/*
 * Tests check how the program's socket wrappers turn the double values carried on links into each
 * plug-in socket's own type and back, and how the port list reports changes. Each test wraps a
 * fresh plug-in socket, writes doubles through the wrapper, then reads the wrapper's double or the
 * socket's Value. NaN or out-of-range input must leave the earlier value in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using ControlIO.Plugins;
using RG.ControlIO.CommonClasses;
using RG.ControlIO.Nodes.Plugins;
using Xunit;

namespace ControlIO.Tests
{
    /// <summary>
    /// Numeric values cross links as double; the program's socket wrappers convert them to the
    /// plug-in socket's own type.
    /// </summary>
    public class SocketConversionTests
    {
        [Fact]
        public void IntSocketRoundsHalfToEvenAndKeepsItsValueWhenTheDoubleDoesNotFit()
        {
            var socket = new InternalSocketIntIn { Socket = new SocketIntInput() };
            // 2.5 lies exactly halfway, so half-to-even rounding gives 2 rather than 3, while 3.5
            // below gives 4.
            socket.WriteDouble(2.5);
            Assert.Equal(2.0, socket.ReadDouble());
            socket.WriteDouble(3.5);
            Assert.Equal(4, socket.Socket.Value);
            // NaN has no integer value, so the 4 written before must remain.
            socket.WriteDouble(double.NaN);
            Assert.Equal(4, socket.Socket.Value);
        }

        [Fact]
        public void DateTimeSocketCarriesTicksAndKeepsItsValueOutOfRange()
        {
            var socket = new InternalSocketDateTimeIn { Socket = new SocketDateTimeInput() };
            var when = new DateTime(2020, 1, 2, 3, 4, 5);
            socket.WriteDouble(when.Ticks);
            Assert.Equal(when, socket.Socket.Value);
            Assert.Equal((double)when.Ticks, socket.ReadDouble());
            // Minus one tick is below DateTime's minimum, so the earlier value stays.
            socket.WriteDouble(-1);
            Assert.Equal(when, socket.Socket.Value);
        }

        [Fact]
        public void TimeSpanSocketsCarryWholeDaysAndNegativeSpansAsTicks()
        {
            var socket = new InternalSocketTimeSpanIn { Socket = new SocketTimeSpanInput() };
            // 1.5 days passes as a tick count, so the half day survives the round trip.
            socket.WriteDouble(TimeSpan.FromDays(1.5).Ticks);
            Assert.Equal(TimeSpan.FromDays(1.5), socket.Socket.Value);
            Assert.Equal((double)TimeSpan.FromDays(1.5).Ticks, socket.ReadDouble());
            var output = new InternalSocketTimeSpanOut { Socket = new SocketTimeSpanOutput() };
            output.WriteDouble(TimeSpan.FromHours(-2).Ticks);
            Assert.Equal(TimeSpan.FromHours(-2), output.Socket.Value);
        }

        [Fact]
        public void PortListRefreshesAChangedSocketAndForgetsTheSocketsItClears()
        {
            var ports = new ItemChangeObservableCollection<InternalSocket>();
            var socket = new InternalSocketBitIn();
            ports.Add(socket);
            var actions = new List<NotifyCollectionChangedAction>();
            ports.CollectionChanged += (sender, e) => actions.Add(e.Action);
            socket.Color = "Red";
            // The Replace comes from the colour change on a held socket; Clear sends one Reset and
            // stops listening, so the later Blue change adds nothing.
            ports.Clear();
            socket.Color = "Blue";
            Assert.Equal(new[] { NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Reset }, actions);
        }
    }
}
