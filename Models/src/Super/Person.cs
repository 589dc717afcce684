namespace Models.Super
{
    /// <summary>
    /// Id and name of a person; base of employees, contact persons and mail addresses.
    /// </summary>
    public class Person
    {
        public Person()
        {
        }

        public Person(int id, string firstName, string lastName)
        {
            this.id = id;
            this.firstName = firstName;
            this.lastName = lastName;
        }

        public int id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
    }
}
