using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace LanvaNo.Types.Contacts
{
    /// <summary>One column of a contacts CSV file: its title, and how a contact reads and writes it.</summary>
    public class ContactColumn
    {
        public ContactColumn(string title, Func<Contact, string> read, Action<Contact, string> write)
        {
            Title = title;
            Read = read;
            Write = write;
        }

        public string Title { get; }
        public Func<Contact, string> Read { get; }
        public Action<Contact, string> Write { get; }
    }

    /// <summary>The columns of a contacts CSV file of one layout; titles are matched ignoring case in its culture.</summary>
    public class ContactHeader
    {
        public ContactHeader(CultureInfo culture, params ContactColumn[] columns)
        {
            Culture = culture;
            Columns = columns;
        }

        public CultureInfo Culture { get; }
        public IReadOnlyList<ContactColumn> Columns { get; }
    }

    /// <summary>Reads and writes contacts as CSV (RFC 4180: comma separated, double quotes).</summary>
    public static class ContactHelper
    {
        public static ContactHeader GetContactHeaderByType(ContactTranslationType translationType, CultureInfo culture)
        {
            switch (translationType)
            {
                case ContactTranslationType.Standard:
                    return new ContactHeader(culture,
                        new ContactColumn("Name", c => c.Name, (c, v) => c.Name = v),
                        new ContactColumn("E-mail", c => c.Pid, (c, v) => c.Pid = v),
                        new ContactColumn("Company", c => c.Company, (c, v) => c.Company = v),
                        new ContactColumn("Phone", c => c.Phone, (c, v) => c.Phone = v),
                        new ContactColumn("Remark", c => c.Remark, (c, v) => c.Remark = v));
                case ContactTranslationType.FromApple:
                    // Apple's Contacts keeps the name in two parts; they are joined with a space.
                    return new ContactHeader(culture,
                        new ContactColumn("First Name", c => FirstName(c.Name), (c, v) => c.Name = JoinName(v, LastName(c.Name))),
                        new ContactColumn("Last Name", c => LastName(c.Name), (c, v) => c.Name = JoinName(FirstName(c.Name), v)),
                        new ContactColumn("E-mail Address", c => c.Pid, (c, v) => c.Pid = v),
                        new ContactColumn("Organization", c => c.Company, (c, v) => c.Company = v),
                        new ContactColumn("Phone", c => c.Phone, (c, v) => c.Phone = v),
                        new ContactColumn("Note", c => c.Remark, (c, v) => c.Remark = v));
                default:
                    throw new ArgumentOutOfRangeException(nameof(translationType));
            }
        }

        /// <summary>
        /// The file's contacts, read lazily row by row, with the row's line number. A row with more
        /// cells than the header is not valid. A header column that the layout does not know is
        /// ignored; a file that lacks one of the layout's columns is refused.
        /// </summary>
        public static IEnumerable<(bool, Contact, int)> GetContacts(ContactHeader header, string path)
        {
            using (var reader = new StreamReader(path, Encoding.UTF8, detectEncodingFromByteOrderMarks: true))
            {
                var line = 0;
                var titles = ReadRow(reader, ref line) ?? throw new JaldevoException("The file is empty.");
                var columns = header.Columns.Select(column =>
                {
                    var index = titles.FindIndex(title => string.Compare(title.Trim(), column.Title, header.Culture, CompareOptions.IgnoreCase) == 0);
                    return index >= 0 ? (column, index) : throw new JaldevoException($"The file has no column \"{column.Title}\".");
                }).ToList();

                List<string> cells;
                while ((cells = ReadRow(reader, ref line)) != null)
                {
                    if (cells.All(string.IsNullOrWhiteSpace))
                        continue;
                    var contact = new Contact();
                    foreach (var (column, index) in columns)
                        column.Write(contact, index < cells.Count ? cells[index].Trim() : string.Empty);
                    yield return (cells.Count <= titles.Count, contact, line);
                }
            }
        }

        /// <summary>Writes the header and the contacts; each result tells whether that contact was written.</summary>
        public static IEnumerable<(bool, Contact)> WriteContacts(ContactHeader header, string path, IEnumerable<Contact> contacts)
        {
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                writer.Write(string.Join(",", header.Columns.Select(column => Quote(column.Title))) + "\r\n");
                foreach (var contact in contacts)
                {
                    writer.Write(string.Join(",", header.Columns.Select(column => Quote(column.Read(contact)))) + "\r\n");
                    yield return (true, contact);
                }
            }
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>One row's cells; a quoted cell may hold commas, doubled quotes and line breaks. Null at the end.</summary>
        private static List<string> ReadRow(TextReader reader, ref int line)
        {
            if (reader.Peek() < 0)
                return null;
            line++;
            var cells = new List<string>();
            var cell = new StringBuilder();
            var quoted = false;
            int ch;
            while ((ch = reader.Read()) >= 0)
            {
                var c = (char)ch;
                if (quoted)
                {
                    if (c == '"' && reader.Peek() == '"')
                        cell.Append((char)reader.Read());
                    else if (c == '"')
                        quoted = false;
                    else
                    {
                        if (c == '\n')
                            line++;
                        cell.Append(c);
                    }
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    cells.Add(cell.ToString());
                    cell.Clear();
                }
                else if (c == '\n')
                    break;
                else if (c != '\r')
                    cell.Append(c);
            }
            cells.Add(cell.ToString());
            return cells;
        }

        private static string FirstName(string name) => name?.Split(new[] { ' ' }, 2)[0] ?? string.Empty;

        private static string LastName(string name)
        {
            var parts = name?.Split(new[] { ' ' }, 2);
            return parts?.Length == 2 ? parts[1] : string.Empty;
        }

        private static string JoinName(string first, string last) => string.Join(" ", new[] { first, last }.Where(part => !string.IsNullOrEmpty(part)));
    }
}
