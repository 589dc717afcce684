using TelviMex.Basic.Daten;
using TelviMex.Basic.DTO.Scheduling;
using TelviMex.Basic.Helper;
using static TelviMex.Core.Tests.CoreDatabase;

namespace TelviMex.Basic.Tests;

public class SchedulingTests
{
    /// <summary>
    /// Shared start three days ahead at 09:00. Each test keeps its rows apart by its own employee
    /// or mail.
    /// </summary>
    private static readonly DateTime Start = DateTime.Today.AddDays(3).AddHours(9);

    [Fact]
    public async Task Scheduling_v1_saves_loads_updates_and_deletes_appointments_of_a_resource()
    {
        int mb = Mitarbeiter();
        // Art=1 and Color are set so the employee shows up in LoadResources with color 255.
        Insert("Update mitarbeiter set Art=1, Color=255 where ID=@ID", ("@ID", mb));
        int status = Insert("Insert Into ticket_status (Bezeichnung) VALUES ('Termin')");
        var helper = new SchedulingHelper();
        var termin = new CustomAppointment { Subject = "Wartung", Location = "Berlin", StartDate = Start, EndDate = Start.AddHours(1), AllDay = false, ResourceID = mb, Status = 1 };

        // The generated ID is written back into the passed object.
        await helper.SaveAppointmentAsync(termin);

        Assert.True(termin.ID > 0);
        var geladen = Assert.Single(await helper.LoadAppointmentsAsync(Start.AddHours(-1), Start.AddHours(1), [mb]));
        Assert.Equal((termin.ID, "Wartung", "Berlin", (DateTime?)Start, (bool?)false, (int?)1), (geladen.ID, geladen.Subject, geladen.Location, geladen.StartDate, geladen.AllDay, geladen.Status));

        // Only Subject is given. Location stays "Berlin", so unset fields are left alone.
        Assert.True(await helper.UpdateAppointmentAsync(termin.ID, new CustomAppointment { Subject = "Wartung Drucker" }));
        // A zero-length window at the start still finds the appointment.
        geladen = Assert.Single(await helper.LoadAppointmentsAsync(Start, Start, [mb]));
        Assert.Equal(("Wartung Drucker", "Berlin"), (geladen.Subject, geladen.Location));

        Assert.True(await helper.DeleteAppointmentAsync(termin.ID));
        // Once the row is gone, the synchronous delete returns false.
        Assert.False(helper.DeleteAppointment(termin.ID));
        Assert.Empty(await helper.LoadAppointmentsAsync(Start, Start, [mb]));
        Assert.Equal(255, Assert.Single(await helper.LoadResources(false), r => r.ID == mb).Color);
        Assert.Equal("Termin", Assert.Single(await helper.LoadStatuses(), s => s.Id == status).Name);
    }

    [Fact]
    public async Task Scheduling_v2_saves_appointments_with_recurrence_and_attendees_and_loads_an_employees_appointments()
    {
        string mail = Unique("erika") + "@example.com";
        int mb = Insert("Insert Into mitarbeiter (Name,E_Mail) VALUES ('Muster',@M)", ("@M", mail));
        var eigener = new CalendarAppointment
        {
            Subject = "Jour fixe", Organizer = mail, StartDate = Start, EndDate = Start.AddHours(1),
            RecurrencePattern = new RecurrencePattern { PatternType = "Weekly", Recurrence_interval = 2, DaysOfWeek = "Monday" },
            Attendees = [new Attendee { Email = "max@example.com", Name = "Max" }, new Attendee { Email = mail }],
        };
        // Organized by someone else, with the employee only as attendee. It must still count among
        // the employee's appointments.
        var eingeladen = new CalendarAppointment { Subject = "Schulung", Organizer = "max@example.com", StartDate = Start.AddDays(1), EndDate = Start.AddDays(1), Attendees = [new Attendee { Email = mail }] };

        await new SchedulingHelperV2().SaveAppointmentsAsync([eigener, eingeladen]);

        // Finds both the appointment organized by this mail and the one it is invited to.
        var termine = await new DatabaseScheduler().GetEmployeeAppointmentsAsync(mb, Start.AddDays(-1), Start.AddDays(2));
        Assert.Equal(["Jour fixe", "Schulung"], termine.Select(t => t.Subject).Order());
        var geladen = termine.Single(t => t.ID == eigener.ID);
        Assert.Equal(2, geladen.RecurrencePattern.Recurrence_interval);
        // Attendees keep their order. A missing Name stays null, and the organizer listed as
        // attendee is kept.
        Assert.Equal(["Max", null], geladen.Attendees.Select(a => a.Name));
    }

    [Fact]
    public async Task Scheduling_v2_update_clears_the_attendees_and_saves_a_newly_gained_recurrence_pattern()
    {
        string mail = Unique("eva") + "@example.com";
        int mb = Insert("Insert Into mitarbeiter (Name,E_Mail) VALUES ('Muster',@M)", ("@M", mail));
        var helper = new SchedulingHelperV2();
        // The v2 save returns the appointment carrying its new ID.
        var termin = await helper.SaveAppointmentAsync(new CalendarAppointment { Subject = "Termin", Organizer = mail, StartDate = Start, EndDate = Start.AddHours(1), Attendees = [new Attendee { Email = "max@example.com" }] });

        // An empty attendee list removes the old attendees. A pattern on a former single
        // appointment is stored new.
        Assert.True(await helper.UpdateAppointmentAsync(termin.ID, new CalendarAppointment
        {
            Subject = "Serie", Organizer = mail, StartDate = Start, EndDate = Start.AddHours(1), Attendees = [],
            RecurrencePattern = new RecurrencePattern { PatternType = "Daily", Recurrence_interval = 3 },
        }));

        var geladen = Assert.Single(await new DatabaseScheduler().GetEmployeeAppointmentsAsync(mb, Start.AddDays(-1), Start.AddDays(1)));
        Assert.Equal(("Serie", "Daily", 3), (geladen.Subject, geladen.RecurrencePattern?.PatternType, geladen.RecurrencePattern?.Recurrence_interval));
        Assert.Empty(geladen.Attendees);
    }
}
