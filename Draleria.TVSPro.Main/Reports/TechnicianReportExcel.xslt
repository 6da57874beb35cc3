<?xml version="1.0" encoding="utf-8"?>
<!-- Technician's appointments (technicianReport/technician from ReportProvider.GetAppointmentReport)
     to an Excel workbook in SpreadsheetML 2003: one worksheet per technician, named by
     excel_sheet_name, one row per appointment. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns="urn:schemas-microsoft-com:office:spreadsheet"
    xmlns:ss="urn:schemas-microsoft-com:office:spreadsheet">
    <xsl:output method="xml" encoding="utf-8" indent="yes" />

    <xsl:template match="/">
        <xsl:processing-instruction name="mso-application">progid="Excel.Sheet"</xsl:processing-instruction>
        <Workbook>
            <Styles>
                <Style ss:ID="h">
                    <Font ss:Bold="1" />
                </Style>
            </Styles>
            <xsl:apply-templates select="technicianReport/technician" />
        </Workbook>
    </xsl:template>

    <xsl:template match="technician">
        <!-- Excel takes sheet names of up to 31 characters. -->
        <Worksheet ss:Name="{substring(excel_sheet_name, 1, 31)}">
            <Table ss:DefaultColumnWidth="90">
                <Row ss:StyleID="h">
                    <Cell><Data ss:Type="String">Techniker</Data></Cell>
                    <xsl:apply-templates select="name | firstname | phone | fax | email" mode="cell" />
                </Row>
                <Row />
                <Row ss:StyleID="h">
                    <Cell><Data ss:Type="String">Termin</Data></Cell>
                    <Cell><Data ss:Type="String">Beschreibung</Data></Cell>
                    <Cell><Data ss:Type="String">Notizen</Data></Cell>
                    <Cell><Data ss:Type="String">Objekt</Data></Cell>
                    <Cell><Data ss:Type="String">Adresse</Data></Cell>
                    <Cell><Data ss:Type="String">Digicode</Data></Cell>
                    <Cell><Data ss:Type="String">Ansprechpartner</Data></Cell>
                    <Cell><Data ss:Type="String">Telefon</Data></Cell>
                </Row>
                <xsl:apply-templates select="appointments/appointment" />
            </Table>
        </Worksheet>
    </xsl:template>

    <!-- The appointment's folder comes as property, each parent folder nested inside it up to the
         customer: the object is named from the customer down, address and contact are the nearest
         folder's that has one. -->
    <xsl:template match="appointment">
        <xsl:variable name="address" select="(property/descendant-or-self::property[normalize-space(address)])[1]/address" />
        <xsl:variable name="contact" select="(property/descendant-or-self::property/contactpeople/contactperson)[1]" />
        <Row>
            <Cell><Data ss:Type="String"><xsl:value-of select="concat(substring(startdate, 9, 2), '.', substring(startdate, 6, 2), '.', substring(startdate, 1, 4), ' ', substring(startdate, 12, 5))" /></Data></Cell>
            <xsl:apply-templates select="description | notes" mode="cell" />
            <Cell>
                <Data ss:Type="String">
                    <xsl:for-each select="property/descendant-or-self::property">
                        <xsl:sort select="count(ancestor::property)" data-type="number" order="descending" />
                        <xsl:value-of select="name" />
                        <xsl:if test="position() != last()"> - </xsl:if>
                    </xsl:for-each>
                </Data>
            </Cell>
            <Cell><Data ss:Type="String"><xsl:for-each select="$address/street1[string()] | $address/street2[string()]"><xsl:value-of select="concat(., ', ')" /></xsl:for-each><xsl:value-of select="normalize-space(concat($address/zip, ' ', $address/city))" /></Data></Cell>
            <Cell><Data ss:Type="String"><xsl:value-of select="$address/digicode" /></Data></Cell>
            <Cell><Data ss:Type="String"><xsl:value-of select="concat($contact/name, ' ', $contact/firstname)" /></Data></Cell>
            <Cell><Data ss:Type="String"><xsl:value-of select="$contact/phone" /></Data></Cell>
        </Row>
    </xsl:template>

    <xsl:template match="*" mode="cell">
        <Cell><Data ss:Type="String"><xsl:value-of select="." /></Data></Cell>
    </xsl:template>
</xsl:stylesheet>
